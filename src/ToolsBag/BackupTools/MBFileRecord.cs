using System.Collections.Generic;

namespace ToolsBag.BackupTools
{
    /// <summary>
    /// One file of a backup as its index lists it: the fields of a Manifest.mbdb record, in their
    /// order there.
    /// </summary>
    public class MBFileRecord
    {
        /// <summary>
        /// Lower-case hex SHA-1 of "Domain-Path": the name the file is stored under.
        /// </summary>
        public string key;
        public string Domain;
        public string Path;
        public string LinkTarget;
        /// <summary>
        /// Lower-case hex SHA-1 of the file's content; null when the index has none.
        /// </summary>
        public string DataHash;
        public byte[] EncryptionKey;
        /// <summary>
        /// Unix file type and permissions; a regular file with rw-r--r-- unless the index says
        /// otherwise.
        /// </summary>
        public ushort Mode = 0x81A4;
        public ulong Inode;
        public uint UserId;
        public uint GroupId;
        public uint LastModified;
        public uint LastAccessed;
        public uint Created;
        public ulong FileLength;
        public byte ProtectionClass;
        /// <summary>
        /// Named values as the index holds them: the names are text, the values bytes.
        /// </summary>
        public List<KeyValuePair<string, byte[]>> Properties = new List<KeyValuePair<string, byte[]>>();

        /// <summary>
        /// Directories are listed with Unix file type 0x4000.
        /// </summary>
        public bool IsDirectory
        {
            get { return (Mode & 0xF000) == 0x4000; }
        }
    }
}
