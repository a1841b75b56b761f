using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace ToolsBag.BackupTools
{
    /// <summary>
    /// Reads and writes Manifest.mbdb, the file index of backups made before iOS 10.
    /// </summary>
    public static class mbdb
    {
        /// <summary>
        /// The key a backup stores a file under: lower-case hex SHA-1 of "Domain-Path".
        /// </summary>
        public static string GetFileKey(string domain, string path)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domain + "-" + path))).ToLowerInvariant();
        }

        public static List<MBFileRecord> ReadMBDB(string backupPath)
        {
            throw new NotImplementedException();
        }

        public static bool WriteMBDB(List<MBFileRecord> records, string currentMbdbPath, string newMbdbPath)
        {
            throw new NotImplementedException();
        }

        public static string UpdateMBDBContentFileInfo(string filePath, MBFileRecord record)
        {
            throw new NotImplementedException();
        }
    }
}
