using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Base of the data-access classes. Created on the phone's current backup, a DAL works on a
    /// copy of that backup's database file for its data type (dbPath), outside the backup; the
    /// *DeviceRecovery classes copy it back and index it. The records that the caller shows and
    /// selects are kept in each DAL's public lists.
    /// </summary>
    public abstract class AbstractData
    {
        /// <summary>
        /// Rows inserted for live records.
        /// </summary>
        public int SuccessCount { get; set; }
        /// <summary>
        /// Rows written for deleted records.
        /// </summary>
        public int DelSuccessCount { get; set; }
        /// <summary>
        /// iOS version of the source backup.
        /// </summary>
        public Version _sourceVersion;
        /// <summary>
        /// The current backup has a Manifest.db (iOS 10 on), and keeps its files in subfolders.
        /// </summary>
        public bool isOverTenVersion;
        /// <summary>
        /// The key that the data type's database file is stored under in a backup.
        /// </summary>
        public string dbKeyName;
        /// <summary>
        /// The working copy of the current backup's database file.
        /// </summary>
        public string dbPath;
        /// <summary>
        /// The source backup's database file, found by GetSourceBackupInfo.
        /// </summary>
        protected string sourceDbPath;

        /// <summary>
        /// The index of a backup from iOS 10 on: a row per file or folder, with the size and SHA-1
        /// digest of the file in two plain columns.
        /// </summary>
        private const string ManifestSchemaSql = "CREATE TABLE IF NOT EXISTS Files (fileID TEXT PRIMARY KEY, domain TEXT, relativePath TEXT, flags INTEGER, file BLOB, size INTEGER, digest BLOB)";
        private const int ManifestFileFlag = 1;
        private const int ManifestDirectoryFlag = 2;

        /// <param name="currentBackupPath">The phone's current backup; null when the DAL only feeds
        /// an export.</param>
        /// <param name="domain">Domain of the database file in a backup.</param>
        /// <param name="relativePath">Its path within that domain.</param>
        /// <param name="createTablesSql">Schema that the working copy gets where it lacks a
        /// table.</param>
        protected AbstractData(string currentBackupPath, string domain, string relativePath, string createTablesSql)
        {
            dbKeyName = mbdb.GetFileKey(domain, relativePath);
            if (string.IsNullOrEmpty(currentBackupPath))
            {
                return;
            }
            isOverTenVersion = File.Exists(Path.Combine(currentBackupPath, "Manifest.db"));
            string workFolder = Path.Combine(Path.GetTempPath(), "RecoveryBLL");
            Directory.CreateDirectory(workFolder);
            dbPath = Path.Combine(workFolder, dbKeyName + "-" + Guid.NewGuid().ToString("N"));
            string backupDbPath = GetBackupFilePath(currentBackupPath, dbKeyName, isOverTenVersion);
            if (File.Exists(backupDbPath))
            {
                File.Copy(backupDbPath, dbPath, true);
            }
            using (SQLiteConnection con = OpenDatabase(dbPath))
            using (SQLiteCommand cmd = new SQLiteCommand(createTablesSql, con))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Where a backup keeps the file of a key: in a folder named after the key's first two
        /// characters from iOS 10 on, flat in the backup before.
        /// </summary>
        public static string GetBackupFilePath(string backupPath, string key, bool overTenVersion)
        {
            return overTenVersion ? Path.Combine(backupPath, key.Substring(0, 2), key) : Path.Combine(backupPath, key);
        }

        /// <summary>
        /// Opens an SQLite database file, creating it when it is not there.
        /// </summary>
        protected static SQLiteConnection OpenDatabase(string path)
        {
            SQLiteConnection con = new SQLiteConnection("Data Source=" + path + ";Version=3;");
            con.Open();
            return con;
        }

        /// <summary>
        /// Runs a statement on the working copy; returns the rows it changed.
        /// </summary>
        protected int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection con = OpenDatabase(dbPath))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                cmd.Parameters.AddRange(parameters);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies the rows with the given row ids of a table from the source database (found by
        /// GetSourceBackupInfo) into the same table of the working copy. A row id that the working
        /// copy already holds is left as it is. Returns the rows copied; none when the source backup
        /// has no such database (attaching it would create an empty one there).
        /// </summary>
        protected int CopyRowsFromSource(string table, IEnumerable<int> rowIds)
        {
            int count = 0;
            if (!File.Exists(sourceDbPath))
            {
                return count;
            }
            using (SQLiteConnection con = OpenDatabase(dbPath))
            {
                using (SQLiteCommand attach = new SQLiteCommand("ATTACH DATABASE @source AS src", con))
                {
                    attach.Parameters.AddWithValue("@source", sourceDbPath);
                    attach.ExecuteNonQuery();
                }
                using (SQLiteCommand cmd = new SQLiteCommand("INSERT OR IGNORE INTO main." + table + " SELECT * FROM src." + table + " WHERE ROWID = @id", con))
                {
                    SQLiteParameter id = cmd.Parameters.Add("@id", System.Data.DbType.Int32);
                    foreach (int rowId in rowIds)
                    {
                        id.Value = rowId;
                        count += cmd.ExecuteNonQuery();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// The first column, as text, that the query gives for each row id (bound to @id) in the
        /// source database; nothing when the source backup has no such database.
        /// </summary>
        protected List<string> ReadSourceText(string sql, IEnumerable<int> rowIds)
        {
            List<string> values = new List<string>();
            if (!File.Exists(sourceDbPath))
            {
                return values;
            }
            using (SQLiteConnection con = OpenDatabase(sourceDbPath))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                SQLiteParameter id = cmd.Parameters.Add("@id", System.Data.DbType.Int32);
                foreach (int rowId in rowIds)
                {
                    id.Value = rowId;
                    values.Add(cmd.ExecuteScalar() as string);
                }
            }
            return values;
        }

        /// <summary>
        /// Finds the source backup's database file for dbKeyName in the layout of the given iOS
        /// version, and keeps it for the inserts. False when there is no source backup or it lacks
        /// the file.
        /// </summary>
        public bool GetSourceBackupInfo(Version backupiOSVersion, string sourceBackupPath)
        {
            _sourceVersion = backupiOSVersion;
            sourceDbPath = string.IsNullOrEmpty(sourceBackupPath) ? null : GetBackupFilePath(sourceBackupPath, dbKeyName, backupiOSVersion.Major >= 10);
            return File.Exists(sourceDbPath);
        }

        /// <summary>
        /// Sets the size and SHA-1 digest of a file in the backup's Manifest.db.
        /// </summary>
        public void UpdateManifestDB(string backupPath, string dbKey, long size, byte[] hash)
        {
            using (SQLiteConnection con = OpenManifestDB(backupPath))
            using (SQLiteCommand cmd = new SQLiteCommand("UPDATE Files SET size = @size, digest = @digest WHERE fileID = @fileID", con))
            {
                cmd.Parameters.AddWithValue("@size", size);
                cmd.Parameters.AddWithValue("@digest", hash);
                cmd.Parameters.AddWithValue("@fileID", dbKey);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The backup's Manifest.db rows of a domain, as records.
        /// </summary>
        public List<MBFileRecord> CreateManifestMBDBObject(string backupPath, string domain)
        {
            List<MBFileRecord> records = new List<MBFileRecord>();
            using (SQLiteConnection con = OpenManifestDB(backupPath))
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT fileID, relativePath, flags, size, digest FROM Files WHERE domain = @domain", con))
            {
                cmd.Parameters.AddWithValue("@domain", domain);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MBFileRecord record = new MBFileRecord();
                        record.key = reader.GetString(0);
                        record.Domain = domain;
                        record.Path = reader.GetString(1);
                        if (!reader.IsDBNull(2) && reader.GetInt64(2) == ManifestDirectoryFlag)
                        {
                            record.Mode = 0x41ED;
                        }
                        record.FileLength = reader.IsDBNull(3) ? 0 : (ulong)reader.GetInt64(3);
                        record.DataHash = reader.IsDBNull(4) ? null : Convert.ToHexString((byte[])reader[4]).ToLowerInvariant();
                        records.Add(record);
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// Adds Manifest.db rows for the records.
        /// </summary>
        public void InsertManifestDB(string backupPath, List<MBFileRecord> records)
        {
            using (SQLiteConnection con = OpenManifestDB(backupPath))
            using (SQLiteTransaction transaction = con.BeginTransaction())
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT OR REPLACE INTO Files (fileID, domain, relativePath, flags, size, digest) VALUES (@fileID, @domain, @relativePath, @flags, @size, @digest)", con, transaction))
            {
                foreach (MBFileRecord record in records)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@fileID", record.key);
                    cmd.Parameters.AddWithValue("@domain", record.Domain);
                    cmd.Parameters.AddWithValue("@relativePath", record.Path);
                    cmd.Parameters.AddWithValue("@flags", record.IsDirectory ? ManifestDirectoryFlag : ManifestFileFlag);
                    cmd.Parameters.AddWithValue("@size", (long)record.FileLength);
                    cmd.Parameters.AddWithValue("@digest", string.IsNullOrEmpty(record.DataHash) ? null : Convert.FromHexString(record.DataHash));
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Opens the backup's Manifest.db, giving it the Files table where it lacks it.
        /// </summary>
        private static SQLiteConnection OpenManifestDB(string backupPath)
        {
            SQLiteConnection con = OpenDatabase(Path.Combine(backupPath, "Manifest.db"));
            using (SQLiteCommand cmd = new SQLiteCommand(ManifestSchemaSql, con))
            {
                cmd.ExecuteNonQuery();
            }
            return con;
        }
    }
}
