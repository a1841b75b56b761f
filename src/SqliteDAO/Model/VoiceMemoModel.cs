namespace SqliteDAO.Model
{
    public class VoiceMemoModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Where the recording sits in the backup.
        /// </summary>
        public string RealPath { get; set; }
    }
}
