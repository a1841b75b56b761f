namespace SqliteDAO.Model
{
    public class VoiceMemoModel
    {
        /// <summary>
        /// The memo's label, which names the exported file.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The memo's path on the phone, e.g. "Media/Recordings/20150302 101010.m4a"; the exported
        /// file takes its extension.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The recording's file in the backup, which is stored under its key, without an
        /// extension.
        /// </summary>
        public string RealPath { get; set; }
    }
}
