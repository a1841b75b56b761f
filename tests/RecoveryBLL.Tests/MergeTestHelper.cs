using System.Data.SQLite;
using System.Security.Cryptography;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using ToolsBag.Tool;
using Xunit;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Shared steps of the merge tests: the versions, backups holding a data type's database in the
    /// DAL's own schema, and checks on a backup's files and index.
    /// </summary>
    internal static class MergeTestHelper
    {
        public static void SetVersions(int source, int device)
        {
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            info.IsiCloud9Backup = false;
            info.BackupiOSVersion = new Version(source, 0);
            info.IOSVersion = new Version(device, 0);
        }

        /// <summary>
        /// A backup whose database for the data type has the DAL's schema and the rows that sql adds.
        /// </summary>
        public static string BackupWithDb(bool overTen, Func<string, AbstractData> newDal, string domain, string path, string sql)
        {
            string dbPath = newDal(TestBackup.Create(overTen)).dbPath;
            Exec(dbPath, sql);
            string backup = TestBackup.Create(overTen);
            TestBackup.AddFile(backup, overTen, domain, path, dbPath);
            return backup;
        }

        public static string FileWith(string text)
        {
            string path = Path.Combine(TestBackup.NewFolder(), "file");
            File.WriteAllText(path, text);
            return path;
        }

        public static void Exec(string dbPath, string sql)
        {
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first column of every row that the query gives, as text.
        /// </summary>
        public static List<string> Column(string dbPath, string sql)
        {
            List<string> values = new List<string>();
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                con.Open();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(Convert.ToString(reader[0]));
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Asserts that the backup's index holds the size and digest of the file stored under the
        /// key, and returns the file's path.
        /// </summary>
        public static string AssertIndexed(string backup, bool overTen, string domain, string key)
        {
            string file = AbstractData.GetBackupFilePath(backup, key, overTen);
            byte[] bytes = File.ReadAllBytes(file);
            List<MBFileRecord> records = overTen ? new BookmarkDataDAL(null).CreateManifestMBDBObject(backup, domain) : mbdb.ReadMBDB(backup);
            MBFileRecord record = records.Single(r => r.key == key);
            Assert.Equal((ulong)bytes.Length, record.FileLength);
            Assert.Equal(Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant(), record.DataHash);
            return file;
        }
    }
}
