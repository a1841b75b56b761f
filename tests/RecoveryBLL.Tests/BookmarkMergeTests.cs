/*
 * Checks the device merges of bookmarks. With CTDevice, selected rows of the source backup's
 * database and selected deleted bookmarks go into the current backup's database. With DDTDevice,
 * only the selected deleted ones do. MergeTestHelper sets the backup versions, builds backups
 * whose bookmark database is filled by given SQL, and reads one column. AssertIndexed checks that
 * a backup's index describes its database. The tests cover new rows, unselected items, a source
 * without the database, and inserts or copies that fail.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class BookmarkMergeTests
    {
        /// <summary>
        /// The domain and path under which the bookmark database sits in a backup.
        /// </summary>
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/Safari/Bookmarks.db";

        [Fact]
        public void MergeCopiesSelectedBookmarksAndWritesDeletedOnes()
        {
            // Each test gives SetVersions numbers that match the layout flags of its backups: 10
            // for the newer layout and 9 for the older, source first.
            SetVersions(10, 9);
            string source = BackupWithDb(true, b => new BookmarkDataDAL(b), Domain, DbPath,
                "INSERT INTO bookmarks VALUES (1, 0, 'kept', 'http://kept'), (2, 0, 'other', 'http://other'), (3, 1, 'folder', NULL);");
            string current = BackupWithDb(false, b => new BookmarkDataDAL(b), Domain, DbPath, "INSERT INTO bookmarks VALUES (1, 0, 'kept', 'http://kept');");
            BookmarkDataDAL dal = new BookmarkDataDAL(current);
            // Row 1 is already in the current database and row 2 is unselected. The folder row 3
            // is selected, and the last item is a deleted bookmark with no row in the source.
            dal.AddBookmarkItemList.Add(new BookmarkModel { RowId = 1, IsSelected = true });
            dal.AddBookmarkItemList.Add(new BookmarkModel { RowId = 2 });
            dal.AddBookmarkItemList.Add(new BookmarkModel { RowId = 3, IsSelected = true, IsFolder = true });
            dal.AddBookmarkItemList.Add(new BookmarkModel { IsSelected = true, IsDeleteData = true, Title = "gone", Url = "http://gone" });
            BookmarkRecovery recovery = new BookmarkRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            // Row 1 was there already, so the folder and the deleted bookmark are the new rows.
            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // The deleted bookmark ends up as id 4, after rows 1 and 3, and the folder's NULL url
            // shows here as empty.
            Assert.Equal(new[] { "1|0|kept|http://kept", "3|1|folder|", "4|0|gone|http://gone" },
                Column(db, "SELECT id || '|' || type || '|' || title || '|' || IFNULL(url, '') FROM bookmarks ORDER BY id"));
            // The source backup's index still matches its own database after the merge.
            AssertIndexed(source, true, Domain, dal.dbKeyName);
        }

        [Fact]
        public void DeletedBookmarksAreWrittenIntoTheCurrentBackup()
        {
            SetVersions(9, 10);
            string current = BackupWithDb(true, b => new BookmarkDataDAL(b), Domain, DbPath, "");
            BookmarkDataDAL dal = new BookmarkDataDAL(current);
            dal.BookmarkDelItemList.Add(new BookmarkModel { IsSelected = true, IsDeleteData = true, Title = "gone", Url = "http://gone" });
            // The unselected deleted bookmark "left" is not written, so only one row results.
            dal.BookmarkDelItemList.Add(new BookmarkModel { IsDeleteData = true, Title = "left", Url = "http://left" });
            BookmarkRecovery recovery = new BookmarkRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            Assert.Equal(new[] { "gone|http://gone" }, Column(db, "SELECT title || '|' || url FROM bookmarks"));
        }

        [Fact]
        public void MergeFromASourceBackupWithoutTheDatabaseCopiesNothingAndLeavesItAlone()
        {
            SetVersions(9, 9);
            string source = TestBackup.Create(false);
            string current = BackupWithDb(false, b => new BookmarkDataDAL(b), Domain, DbPath, "");
            BookmarkDataDAL dal = new BookmarkDataDAL(current);
            dal.AddBookmarkItemList.Add(new BookmarkModel { RowId = 1, IsSelected = true });

            // CTDevice with no source path and DDTDevice with no current path both return false.
            Assert.False(new BookmarkRecovery(dal, RecoveryFormat.CTDevice) { CurrentBackupPath = current }.StartRecoveryData());
            Assert.False(new BookmarkRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = source }.StartRecoveryData());
            BookmarkRecovery recovery = new BookmarkRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            // The result is not checked here. What matters is that no row is copied and no
            // database file appears in the source backup.
            recovery.StartRecoveryData();

            Assert.Equal(0, recovery.SuccessCount);
            Assert.Empty(Column(AssertIndexed(current, false, Domain, dal.dbKeyName), "SELECT id FROM bookmarks"));
            Assert.False(File.Exists(AbstractData.GetBackupFilePath(source, dal.dbKeyName, false)));
        }

        [Fact]
        public void MergeAndDeletedWriteFailWhenTheInsertOrTheCopyIntoTheBackupFails()
        {
            SetVersions(10, 10);
            string source = BackupWithDb(true, b => new BookmarkDataDAL(b), Domain, DbPath, "INSERT INTO bookmarks VALUES (1, 0, 'kept', 'http://kept');");
            // A bookmarks table with other columns takes neither insert; a backup without the
            // database lacks the folder that the database is copied into.
            string otherTable = BackupWithDb(true, b => new BookmarkDataDAL(b), Domain, DbPath, "DROP TABLE bookmarks; CREATE TABLE bookmarks (id INTEGER PRIMARY KEY, name TEXT);");
            // Builds a fresh request on the given backup with one selected source row and one
            // selected deleted bookmark, so both formats take the same input.
            bool Run(string current, RecoveryFormat format)
            {
                BookmarkDataDAL dal = new BookmarkDataDAL(current);
                dal.AddBookmarkItemList.Add(new BookmarkModel { RowId = 1, IsSelected = true });
                dal.BookmarkDelItemList.Add(new BookmarkModel { IsSelected = true, IsDeleteData = true, Title = "gone", Url = "http://gone" });
                return new BookmarkRecovery(dal, format) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData();
            }

            // Both formats return false on the table with other columns and on a fresh backup that
            // lacks the database.
            Assert.False(Run(otherTable, RecoveryFormat.CTDevice));
            Assert.False(Run(otherTable, RecoveryFormat.DDTDevice));
            Assert.False(Run(TestBackup.Create(true), RecoveryFormat.CTDevice));
            Assert.False(Run(TestBackup.Create(true), RecoveryFormat.DDTDevice));
        }
    }
}
