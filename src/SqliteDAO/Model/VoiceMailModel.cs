namespace SqliteDAO.Model
{
    public class VoiceMailModel : DataBaseModel
    {
        public int RowId { get; set; }
        /// <summary>
        /// The recording's name on the phone, e.g. "5.amr", which names the exported file.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The recording's file in the backup.
        /// </summary>
        public string FilePath { get; set; }
    }
}
