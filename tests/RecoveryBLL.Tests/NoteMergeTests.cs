/*
 * Runs NoteRecovery against small backups built by MergeTestHelper and TestBackup, then reads the
 * note database back out of the current backup. Each test first calls SetVersions and builds the
 * backups, then fills a NoteDataDAL opened on the current backup and calls StartRecoveryData. With
 * CTDevice and a source backup, the selected notes are copied in together with their rows and
 * media file, and deleted notes are added as well. With DDTDevice, only the selected deleted notes
 * are written. When the current note table has other columns, both runs return false.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class NoteMergeTests
    {
        private const string Domain = "AppDomainGroup-group.com.apple.notes";
        private const string DbPath = "NoteStore.sqlite";

        [Fact]
        public void MergeCopiesSelectedNotesWithTheirMediaAndWritesDeletedOnes()
        {
            // Both values are 10 or above, in step with the true flag given to both backups below.
            SetVersions(10, 11);
            // Rows 2 and 3 hang under note 1 through ParentId and play its attachment and media
            // rows; only row 3 has a FilePath, which matches the file added next. Row 4 is a note
            // that is never selected.
            string source = BackupWithDb(true, b => new NoteDataDAL(b), Domain, DbPath,
                "INSERT INTO NoteObject (Id, ParentId, Title, Content, FileName, FilePath) VALUES " +
                "(1, NULL, 'Shopping', 'milk', NULL, NULL), (2, 1, NULL, NULL, 'a.jpg', NULL), " +
                "(3, 2, NULL, NULL, 'a.jpg', 'Media/ABC/a.jpg'), (4, NULL, 'Left out', '', NULL, NULL);");
            // The key that is returned lets the last assertion find the same media file inside the
            // current backup.
            string mediaKey = TestBackup.AddFile(source, true, Domain, "Media/ABC/a.jpg", FileWith("jpeg"));
            string current = BackupWithDb(true, b => new NoteDataDAL(b), Domain, DbPath,
                "INSERT INTO NoteObject (Id, Title) VALUES (10, 'On the phone');");
            NoteDataDAL dal = new NoteDataDAL(current);
            NoteModel note = new NoteModel { RowId = 1, IsSelected = true };
            // RowID and MediaId point at source rows 2 and 3, so the merge also takes those rows
            // along with note 1.
            note.AttachmentList.Add(new NoteAttachment { RowID = 2, MediaId = 3 });
            dal.AddNoteItemList.Add(note);
            // No IsSelected, so this note is left out of the merge.
            dal.AddNoteItemList.Add(new NoteModel { RowId = 4 });
            // A deleted note has no RowId; its title and text go in as a new row.
            dal.AddNoteItemList.Add(new NoteModel { IsSelected = true, IsDeleteData = true, Title = "Gone", Content = "bread" });

            NoteRecovery recovery = new NoteRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            // The selected note (copied with its attachment and media rows) and the deleted note.
            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // Copied rows keep their ids 1 to 3, and rows 2 and 3 have NULL titles, which show as
            // "". Id 10 was already in the current backup. "Gone" sorts after 10 because it gets a
            // new id. Row 4 is absent.
            Assert.Equal(new[] { "Shopping", "", "", "On the phone", "Gone" }, Column(db, "SELECT IFNULL(Title, '') FROM NoteObject ORDER BY Id"));
            Assert.Equal("jpeg", File.ReadAllText(AssertIndexed(current, true, Domain, mediaKey)));
        }

        [Fact]
        public void DeletedNotesAreWrittenIntoTheCurrentBackup()
        {
            SetVersions(9, 9);
            // Given false: a backup indexed by Manifest.mbdb rather than Manifest.db.
            string current = BackupWithDb(false, b => new NoteDataDAL(b), Domain, DbPath, "INSERT INTO NoteObject (Id, Title) VALUES (1, 'Kept');");
            NoteDataDAL dal = new NoteDataDAL(current);
            // CreatDate lands in the CreationDate column, as the query below reads it back.
            dal.NoteDelItemList.Add(new NoteModel { IsSelected = true, Title = "Gone", Content = "bread", CreatDate = 500.5 });
            dal.NoteDelItemList.Add(new NoteModel { Title = "Not selected" });

            NoteRecovery recovery = new NoteRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // For "Kept", Content and CreationDate are NULL, so the whole '|' chain is NULL and
            // IFNULL leaves only the title. The second row gives "Gone|bread|500.5".
            Assert.Equal(new[] { "Kept", "Gone|bread|500.5" }, Column(db, "SELECT Title || IFNULL('|' || Content || '|' || CreationDate, '') FROM NoteObject ORDER BY Id"));
        }

        [Fact]
        public void MergeAndDeletedWriteFailWhenTheInsertFails()
        {
            SetVersions(10, 10);
            string source = BackupWithDb(true, b => new NoteDataDAL(b), Domain, DbPath, "INSERT INTO NoteObject (Id, Title) VALUES (1, 'Shopping');");
            // A note table with other columns takes neither insert.
            string current = BackupWithDb(true, b => new NoteDataDAL(b), Domain, DbPath, "DROP TABLE NoteObject; CREATE TABLE NoteObject (Id INTEGER PRIMARY KEY, Name TEXT);");
            NoteDataDAL dal = new NoteDataDAL(current);
            dal.AddNoteItemList.Add(new NoteModel { RowId = 1, IsSelected = true });
            dal.NoteDelItemList.Add(new NoteModel { IsSelected = true, Title = "Gone", Content = "bread" });

            // The same DAL serves both runs; the merge fails on the selected note and the
            // deleted-note write fails on the deleted one.
            Assert.False(new NoteRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData());
            Assert.False(new NoteRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current }.StartRecoveryData());
        }
    }
}
