namespace SqliteDAO.Model
{
    public class VoiceMailModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Where the recording sits in the backup.
        /// </summary>
        public string FilePath { get; set; }
    }
}
