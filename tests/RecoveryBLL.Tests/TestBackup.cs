using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Builds small backups for the tests: a folder with its index, and files stored under their
    /// keys, through the library's own index code.
    /// </summary>
    internal static class TestBackup
    {
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "RecoveryBLL.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// An empty backup: an empty Manifest.db from iOS 10 on, an empty Manifest.mbdb before.
        /// </summary>
        public static string Create(bool overTen)
        {
            string backup = NewFolder();
            if (overTen)
            {
                File.WriteAllBytes(Path.Combine(backup, "Manifest.db"), new byte[0]);
            }
            else
            {
                mbdb.WriteMBDB(new List<MBFileRecord>(), null, Path.Combine(backup, "Manifest.mbdb"));
            }
            return backup;
        }

        /// <summary>
        /// Copies a file into the backup under its key and indexes it; returns the key.
        /// </summary>
        public static string AddFile(string backupPath, bool overTen, string domain, string relativePath, string sourceFile)
        {
            MBFileRecord record = new MBFileRecord { Domain = domain, Path = relativePath, key = mbdb.GetFileKey(domain, relativePath) };
            string target = AbstractData.GetBackupFilePath(backupPath, record.key, overTen);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(sourceFile, target, true);
            record.DataHash = mbdb.UpdateMBDBContentFileInfo(target, record);
            if (overTen)
            {
                new BookmarkDataDAL(null).InsertManifestDB(backupPath, new List<MBFileRecord> { record });
            }
            else
            {
                string mbdbPath = Path.Combine(backupPath, "Manifest.mbdb");
                List<MBFileRecord> records = mbdb.ReadMBDB(backupPath);
                records.RemoveAll(r => r.key == record.key);
                records.Add(record);
                mbdb.WriteMBDB(records, mbdbPath, mbdbPath);
            }
            return record.key;
        }
    }
}
