namespace ToolsBag.BackupTools
{
    /// <summary>
    /// One file of a backup as its index lists it.
    /// </summary>
    public class MBFileRecord
    {
        /// <summary>
        /// Lower-case hex SHA-1 of "Domain-Path": the name the file is stored under.
        /// </summary>
        public string key;
        public string Domain;
        public string Path;
        public string DataHash;
    }
}
