/*
 * Exercises the backup index in both layouts. Manifest.mbdb is written, read and rewritten through
 * mbdb, then refreshed for a changed file through RecoveryDeviceBase. Manifest.db rows are updated
 * and read per domain through AbstractData. TestBackup builds the backups and adds files under
 * their keys, and each test reads the index back to see what a write left behind. The last test
 * ties a backup's version to the layout in which GetSourceBackupInfo looks for the bookmark
 * database.
 */
using System.Security.Cryptography;
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using ToolsBag.BackupTools;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class BackupIndexTests
    {
        /// <summary>
        /// Reaches RecoveryDeviceBase's index helpers the way its subclasses do.
        /// </summary>
        private class IndexUpdater : RecoveryDeviceBase
        {
            /// <summary>
            /// Lets the tests call UpdateTargetBackupItemMBDBFile from outside the class hierarchy.
            /// </summary>
            public void Update(string backupPath, string dbKey) { UpdateTargetBackupItemMBDBFile(backupPath, dbKey); }
            /// <summary>
            /// The two merge overrides only return true, since no test merges through this class.
            /// </summary>
            public override bool MergeInsertDataToDataBase() { return true; }
            public override bool InsertDeletedDataToDataBase() { return true; }
        }

        private static string WriteFile(string text)
        {
            // Each call uses a new folder, so files with the same name never overwrite one
            // another.
            string path = Path.Combine(TestBackup.NewFolder(), "file");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ManifestMbdbKeepsEveryFieldOfItsRecords()
        {
            string backup = TestBackup.NewFolder();
            // FileLength and Inode are larger than a 32-bit number can hold, so the round trip
            // shows that the wide fields keep all their bits.
            MBFileRecord file = new MBFileRecord
            {
                key = "3d0d7e5fb2ce288813306e4d4636395e047a3d28", Domain = "HomeDomain", Path = "Library/SMS/sms.db",
                DataHash = "00112233445566778899aabbccddeeff00112233",
                EncryptionKey = new byte[] { 1, 2, 3 }, Inode = 1234567890123, UserId = 501, GroupId = 501,
                LastModified = 1400000000, LastAccessed = 1400000001, Created = 1400000002, FileLength = 5000000000, ProtectionClass = 4,
            };
            file.Properties.Add(new KeyValuePair<string, byte[]>("com.apple.assetsd.customCreationDate", Convert.FromHexString("41BF032E80000000")));
            // The folder's key comes from mbdb.GetFileKey on its domain and path, while the file
            // record's key is given as text.
            MBFileRecord folder = new MBFileRecord { key = mbdb.GetFileKey("MediaDomain", "Library/SMS/Attachments"), Domain = "MediaDomain", Path = "Library/SMS/Attachments", Mode = 0x41ED, LinkTarget = "" };

            Assert.True(mbdb.WriteMBDB(new List<MBFileRecord> { file, folder }, null, Path.Combine(backup, "Manifest.mbdb")));
            // The file has every field set, the folder has an empty link target and neither hash nor encryption key.
            List<MBFileRecord> read = mbdb.ReadMBDB(backup);
            // Strict equivalence fails on any field that reads back differently, the byte arrays
            // and the property list included.
            Assert.Equivalent(new[] { file, folder }, read, strict: true);
            // Written back, the index is the same byte for byte, the value that is not UTF-8 text included.
            string again = Path.Combine(TestBackup.NewFolder(), "Manifest.mbdb");
            Assert.True(mbdb.WriteMBDB(read, null, again));
            Assert.Equal(File.ReadAllBytes(Path.Combine(backup, "Manifest.mbdb")), File.ReadAllBytes(again));
        }

        [Fact]
        public void ReadMBDBGivesNullWithoutAReadableIndex()
        {
            string backup = TestBackup.NewFolder();
            // With no Manifest.mbdb at all the result is null, not an empty list.
            Assert.Null(mbdb.ReadMBDB(backup));
            File.WriteAllBytes(Path.Combine(backup, "Manifest.mbdb"), new byte[] { (byte)'m', (byte)'b', (byte)'d', (byte)'b', 5, 0, 0, 10, 1 });
            // A nine-byte file and a file of plain text both give null as well.
            Assert.Null(mbdb.ReadMBDB(backup));
            File.WriteAllText(Path.Combine(backup, "Manifest.mbdb"), "not an index");
            Assert.Null(mbdb.ReadMBDB(backup));
        }

        [Fact]
        public void ChangedDatabaseGetsItsNewHashInManifestMbdbAndTheOldIndexIsKept()
        {
            string backup = TestBackup.Create(false);
            string key = TestBackup.AddFile(backup, false, "HomeDomain", "Library/Notes/notes.sqlite", WriteFile("old"));
            TestBackup.AddFile(backup, false, "HomeDomain", "Library/Other", WriteFile("other"));
            // The file on disk now differs from what the index recorded, and the update has to
            // pick this up.
            File.WriteAllText(Path.Combine(backup, key), "new content");

            new IndexUpdater().Update(backup, key);

            MBFileRecord record = mbdb.ReadMBDB(backup).Single(r => r.key == key);
            // The new hash is the SHA-1 of the file's current bytes in lowercase hex, and the
            // length 11 is the byte count of "new content".
            Assert.Equal(Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(Path.Combine(backup, key)))).ToLowerInvariant(), record.DataHash);
            Assert.Equal(11UL, record.FileLength);
            // The other record is kept, and the index as it was before is saved as
            // Manifest-Copy.mbdb.
            Assert.Equal(2, mbdb.ReadMBDB(backup).Count);
            Assert.True(File.Exists(Path.Combine(backup, "Manifest-Copy.mbdb")));
        }

        [Fact]
        public void AnIndexThatCannotBeWrittenLeavesManifestMbdbInPlace()
        {
            string backup = TestBackup.Create(false);
            string key = TestBackup.AddFile(backup, false, "HomeDomain", "Library/Notes/notes.sqlite", WriteFile("old"));
            string oldHash = mbdb.ReadMBDB(backup).Single().DataHash;
            File.WriteAllText(Path.Combine(backup, key), "new content");
            // A folder where the new index would be written makes the write fail.
            Directory.CreateDirectory(Path.Combine(backup, "Manifest-1.mbdb"));

            // The failed write does not throw out of Update, and the old hash stays in
            // Manifest.mbdb.
            new IndexUpdater().Update(backup, key);

            Assert.Equal(oldHash, mbdb.ReadMBDB(backup).Single().DataHash);
        }

        [Fact]
        public void ManifestDbRowsAreInsertedUpdatedAndReadBackByDomain()
        {
            string backup = TestBackup.Create(true);
            string smsKey = TestBackup.AddFile(backup, true, "HomeDomain", "Library/SMS/sms.db", WriteFile("sms"));
            TestBackup.AddFile(backup, true, "MediaDomain", "Library/SMS/Attachments/a.jpg", WriteFile("jpg"));
            // Any subclass of AbstractData serves here, since the Manifest.db helpers take the
            // backup path as an argument.
            AbstractData dal = new BookmarkDataDAL(null);

            // The length and hash bytes are stored as given, and the hash reads back as lowercase
            // hex: 0xab 0xcd gives "abcd".
            dal.UpdateManifestDB(backup, smsKey, 42, new byte[] { 0xab, 0xcd });

            // CreateManifestMBDBObject turns the Manifest.db rows of one domain into records. Each
            // domain here yields only its own file, and an unused domain yields none.
            MBFileRecord sms = dal.CreateManifestMBDBObject(backup, "HomeDomain").Single();
            Assert.Equal(smsKey, sms.key);
            Assert.Equal("Library/SMS/sms.db", sms.Path);
            Assert.Equal(42UL, sms.FileLength);
            Assert.Equal("abcd", sms.DataHash);
            MBFileRecord attachment = dal.CreateManifestMBDBObject(backup, "MediaDomain").Single();
            Assert.Equal("Library/SMS/Attachments/a.jpg", attachment.Path);
            Assert.Empty(dal.CreateManifestMBDBObject(backup, "CameraRollDomain"));
        }

        [Theory]
        [InlineData(9, false)]
        [InlineData(10, true)]
        public void GetSourceBackupInfoFindsTheDatabaseInTheLayoutOfTheVersion(int major, bool overTen)
        {
            // Major version 9 pairs with the older layout and 10 with the newer one, matching the
            // flag given to TestBackup.Create.
            string source = TestBackup.Create(overTen);
            AbstractData dal = new BookmarkDataDAL(null);
            Version version = new Version(major, 3);

            // Without the bookmark database the lookup fails. Once the database is added the
            // lookup succeeds and keeps the version. A version of the other layout fails again,
            // because the version chooses where the database is looked for.
            Assert.False(dal.GetSourceBackupInfo(version, source));
            TestBackup.AddFile(source, overTen, "HomeDomain", "Library/Safari/Bookmarks.db", WriteFile("db"));
            Assert.True(dal.GetSourceBackupInfo(version, source));
            Assert.Equal(version, dal._sourceVersion);
            Assert.False(dal.GetSourceBackupInfo(new Version(overTen ? 9 : 10, 0), source));
        }
    }
}
