/*
 * Checks merging calls into a device backup. Selected calls are copied by row id from the source
 * backup's database into the current one, and selected deleted calls are written as new rows. Each
 * backup's index must still match its database afterwards. MergeTestHelper supplies the version
 * settings, backups holding a seeded call database, the index check and column reads. Failures
 * show up as StartRecoveryData returning false.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class CallHistoryMergeTests
    {
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/CallHistoryDB/CallHistory.storedata";
        private const string Calls = "INSERT INTO CallRecord (Id, Name, Address) VALUES (1, 'Ann', '111'), (2, 'Bob', '222');";

        [Fact]
        public void MergeCopiesSelectedCallsAndWritesDeletedOnesAndLeavesTheSourceIndexMatchingItsDatabase()
        {
            // This test pairs versions 10 with backups built with true, while the other tests pair
            // 9 with false, so both backup variants are covered.
            SetVersions(10, 10);
            string source = BackupWithDb(true, b => new CallHistoryDataDAL(b), Domain, DbPath, Calls);
            string current = BackupWithDb(true, b => new CallHistoryDataDAL(b), Domain, DbPath, "INSERT INTO CallRecord (Id, Name) VALUES (5, 'Cid');");
            CallHistoryDataDAL dal = new CallHistoryDataDAL(current);
            dal.AddCallHistoryItems.Add(new CallHistoryModel { RowId = 2, IsSelected = true });
            // RowId 1 is not selected, so Ann's row is not copied.
            dal.AddCallHistoryItems.Add(new CallHistoryModel { RowId = 1 });
            // Dan has no row id; IsDeleteData marks it to be written from its own fields rather
            // than copied from the source.
            dal.AddCallHistoryItems.Add(new CallHistoryModel { IsSelected = true, IsDeleteData = true, Name = "Dan", Address = "444", DurationText = "00:01:00" });

            CallHistoryRecovery recovery = new CallHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // Bob's copied row sorts before the existing Cid (Id 5) and the written Dan after it,
            // with Ann absent; SuccessCount 2 counts Bob and Dan.
            Assert.Equal(new[] { "Bob|222", "Cid|", "Dan|444" }, Column(db, "SELECT Name || '|' || IFNULL(Address, '') FROM CallRecord ORDER BY Id"));
            Assert.Equal(2, recovery.SuccessCount);
            // The source backup's index still describes its own, unchanged database.
            AssertIndexed(source, true, Domain, dal.dbKeyName);
        }

        [Fact]
        public void DeletedCallsAreWrittenOnlyWhenTheSourceBackupHasTheDatabase()
        {
            SetVersions(9, 9);
            string current = BackupWithDb(false, b => new CallHistoryDataDAL(b), Domain, DbPath, "");
            (bool, int) Run(string source)
            {
                CallHistoryDataDAL dal = new CallHistoryDataDAL(current);
                dal.CallHistoryDelItemList.Add(new CallHistoryModel { IsSelected = true, Name = "Dan", CallingType = "Missed" });
                dal.CallHistoryDelItemList.Add(new CallHistoryModel { Name = "Not selected" });
                CallHistoryRecovery recovery = new CallHistoryRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
                bool result = recovery.StartRecoveryData();
                return (result, recovery.SuccessCount);
            }

            // Without a source path, or with a source backup lacking the call database, the
            // deleted call is not written even though it needs no source row.
            Assert.Equal((false, 0), Run(null));
            Assert.Equal((false, 0), Run(TestBackup.Create(false)));
            Assert.Equal((true, 1), Run(BackupWithDb(false, b => new CallHistoryDataDAL(b), Domain, DbPath, Calls)));

            // Only the third run wrote, so the table holds just Dan.
            string db = AssertIndexed(current, false, Domain, new CallHistoryDataDAL(null).dbKeyName);
            Assert.Equal(new[] { "Dan|Missed" }, Column(db, "SELECT Name || '|' || CallingType FROM CallRecord"));
        }

        [Fact]
        public void MergeAndDeletedCallsReportFailureWhenTheCurrentDatabaseCannotTakeTheRows()
        {
            SetVersions(9, 9);
            // The current backup's call table lacks the columns that the rows carry.
            string narrow = Path.Combine(TestBackup.NewFolder(), "db");
            Exec(narrow, "CREATE TABLE CallRecord (Id INTEGER PRIMARY KEY, Name TEXT);");
            string current = TestBackup.Create(false);
            TestBackup.AddFile(current, false, Domain, DbPath, narrow);
            string source = BackupWithDb(false, b => new CallHistoryDataDAL(b), Domain, DbPath, Calls);
            CallHistoryDataDAL dal = new CallHistoryDataDAL(current);
            dal.AddCallHistoryItems.Add(new CallHistoryModel { RowId = 1, IsSelected = true });
            dal.CallHistoryDelItemList.Add(new CallHistoryModel { IsSelected = true, Name = "Dan" });

            // The same DAL serves both formats, and both the copy of row 1 and the write of Dan
            // fail against the narrow table.
            Assert.False(new CallHistoryRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData());
            Assert.False(new CallHistoryRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData());
        }
    }
}
