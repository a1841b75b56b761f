/*
 * Merges Safari history from a source backup into the current one with CTDevice, and writes
 * deleted entries with DDTDevice. Rows are read back from the history_items table that
 * AssertIndexed finds in the backup. In the first test, the source uses the old index and the
 * current backup the new one. Inserts fail on a table with other columns. Both formats also fail
 * on a backup that holds no history database.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class SafariHistoryMergeTests
    {
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/Safari/History.db";

        [Fact]
        public void MergeCopiesSelectedEntriesAndWritesDeletedOnes()
        {
            // Source below 10 and current at 10, in step with the false and true flags of the two
            // backups.
            SetVersions(9, 10);
            string source = BackupWithDb(false, b => new SafariHistoryDataDAL(b), Domain, DbPath,
                "INSERT INTO history_items VALUES (7, 'http://seven', 'seven'), (8, 'http://eight', 'eight');");
            string current = BackupWithDb(true, b => new SafariHistoryDataDAL(b), Domain, DbPath, "INSERT INTO history_items VALUES (1, 'http://one', 'one');");
            SafariHistoryDataDAL dal = new SafariHistoryDataDAL(current);
            dal.AddSafariHistoryItem.Add(new SafariHistoryModel { RowId = 7, IsSelected = true });
            // Not selected, so source row 8 is not copied.
            dal.AddSafariHistoryItem.Add(new SafariHistoryModel { RowId = 8 });
            // A deleted entry in the merge list goes in as a new row with its own title and URL.
            dal.AddSafariHistoryItem.Add(new SafariHistoryModel { IsSelected = true, IsDeleteData = true, Title = "gone", RedirectDistinationUrl = "http://gone" });
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // Row 7 keeps its id. The deleted entry takes the next free id, 8, which is not the
            // source's unselected row 8.
            Assert.Equal(new[] { "1|http://one|one", "7|http://seven|seven", "8|http://gone|gone" },
                Column(db, "SELECT id || '|' || url || '|' || title FROM history_items ORDER BY id"));
            // After the merge, the source backup still indexes its database.
            AssertIndexed(source, false, Domain, dal.dbKeyName);
        }

        [Fact]
        public void DeletedEntriesAreWrittenIntoTheCurrentBackup()
        {
            SetVersions(9, 9);
            // An empty statement leaves history_items with no rows.
            string current = BackupWithDb(false, b => new SafariHistoryDataDAL(b), Domain, DbPath, "");
            SafariHistoryDataDAL dal = new SafariHistoryDataDAL(current);
            dal.SafariHistoryDelItemList.Add(new SafariHistoryModel { IsSelected = true, IsDeleteData = true, Title = "gone", RedirectDistinationUrl = "http://gone" });
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            Assert.Equal(new[] { "http://gone|gone" }, Column(db, "SELECT url || '|' || title FROM history_items"));
        }

        [Fact]
        public void MergeAndDeletedWriteFailWhenTheInsertOrTheCopyIntoTheBackupFails()
        {
            SetVersions(10, 10);
            string source = BackupWithDb(true, b => new SafariHistoryDataDAL(b), Domain, DbPath, "INSERT INTO history_items VALUES (7, 'http://seven', 'seven');");
            // A history table with other columns takes neither insert; a backup without the
            // database lacks the folder that the database is copied into.
            string otherTable = BackupWithDb(true, b => new SafariHistoryDataDAL(b), Domain, DbPath, "DROP TABLE history_items; CREATE TABLE history_items (id INTEGER PRIMARY KEY, name TEXT);");
            // Builds a fresh DAL for each run, with one selected row to copy and one deleted
            // entry.
            bool Run(string current, RecoveryFormat format)
            {
                SafariHistoryDataDAL dal = new SafariHistoryDataDAL(current);
                dal.AddSafariHistoryItem.Add(new SafariHistoryModel { RowId = 7, IsSelected = true });
                dal.SafariHistoryDelItemList.Add(new SafariHistoryModel { IsSelected = true, IsDeleteData = true, Title = "gone", RedirectDistinationUrl = "http://gone" });
                return new SafariHistoryRecovery(dal, format) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData();
            }

            Assert.False(Run(otherTable, RecoveryFormat.CTDevice));
            Assert.False(Run(otherTable, RecoveryFormat.DDTDevice));
            // An empty backup with an empty Manifest.db and no history database to copy into.
            Assert.False(Run(TestBackup.Create(true), RecoveryFormat.CTDevice));
            Assert.False(Run(TestBackup.Create(true), RecoveryFormat.DDTDevice));
        }
    }
}
