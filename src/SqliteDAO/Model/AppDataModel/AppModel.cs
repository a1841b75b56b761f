using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    /// <summary>
    /// An app and the files of one kind (documents, photos, audio or video) that it keeps.
    /// </summary>
    public class AppModel
    {
        public string AppName { get; set; }
        public List<AppFileModel> FilesList { get; set; } = new List<AppFileModel>();
    }

    public class AppFileModel
    {
        public string FileName { get; set; }
        /// <summary>
        /// Where the file sits in the backup, or on the phone when the app is read off it.
        /// </summary>
        public string FilePath { get; set; }
    }
}
