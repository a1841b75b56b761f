/*
 * Checks Tools.HResultPublic and Tools.TryCopyFile. TryCopyFile returns 0 on success, -10 for
 * other copy errors such as a missing source, and -39 when the disk is full. The tests also check
 * how the recovery jobs handle IsSkip, an empty selection and a null export path. Skip keeps the
 * record being written and counts the rest as failures. Each job built by CreateJob holds one
 * record that must not be exported, so it returns false both with and without an export folder. In
 * either case it leaves no files behind.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.Tool;
using Xunit;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// The rules that the file exports rest on: the full-disk code, skip, and the checks for
    /// nothing selected and no export folder.
    /// </summary>
    public class ToolsTests
    {
        [Fact]
        public void FullDiskIsMinus39AndOtherCopyErrorsMinus10()
        {
            // The Windows disk-full HResult reads as 112 on any system, and ENOSPC does off Windows.
            Assert.Equal(112, Tools.HResultPublic(new IOException("full", unchecked((int)0x80070070))));
            if (!OperatingSystem.IsWindows())
            {
                // 28 is the errno passed as the HResult off Windows.
                Assert.Equal(112, new IOException("full", 28).HResultPublic());
            }
            string folder = ExportScratch.NewExportFolder();
            string source = Path.Combine(folder, "a.txt");
            File.WriteAllText(source, "data");
            // Returns 0, and the missing "sub" folder is created for the target.
            Assert.Equal(0, Tools.TryCopyFile(source, Path.Combine(folder, "sub", "b.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            // A missing source gives -10.
            Assert.Equal(-10, Tools.TryCopyFile(Path.Combine(folder, "missing.txt"), Path.Combine(folder, "c.txt")));
            // Runs only on systems that have /dev/full.
            if (File.Exists("/dev/full"))
            {
                // Every write to /dev/full fails with "no space left on device".
                Assert.Equal(-39, Tools.TryCopyFile(source, "/dev/full"));
            }
        }

        [Fact]
        public void SkipStopsAfterTheCurrentRecordAndCountsTheRestAsFailures()
        {
            string export = ExportScratch.NewExportFolder();
            string attachment = Path.Combine(export, "backup-file");
            File.WriteAllText(attachment, "jpeg bytes");
            NoteRecovery recovery = new NoteRecovery(NoteExportTests.FillDal(attachment), RecoveryFormat.TEXT);
            // Progress is raised before a note is written, so the first note is still saved.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;

            Assert.True(recovery.StartRecoveryData());

            // Only the first note reaches the export folder.
            Assert.Equal(new[] { "Shopping.txt" }, ExportFolder.Files(RecoveryDataEnum.Note));
            Assert.Equal((1, 1), (recovery.SuccessCount, recovery.FailureCount));
            // No NoteAttach folder is made by the skipped run.
            Assert.False(Directory.Exists(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Note), "NoteAttach")));
        }

        /// <summary>
        /// Each job with one record that it must not export: unselected, or of the other kind.
        /// </summary>
        private static RecoveryBase CreateJob(string job, string backup)
        {
            // The calendar job gets a reminder and the reminder job gets a non-reminder. The note,
            // call and contact jobs get an unselected record.
            switch (job)
            {
                case "note":
                    return new NoteRecovery(new NoteDataDAL(null) { NoteItemList = { new NoteModel { Title = "a" } } }, RecoveryFormat.TEXT);
                case "call":
                    return new CallHistoryRecovery(new CallHistoryDataDAL(null) { CallHistoryList = { new CallHistoryModel { Name = "a" } } }, RecoveryFormat.TEXT) { SourceBackupPath = backup };
                case "contact":
                    return new ContactRecovery(new ContactDataDAL(null) { ContactItemList = { new ContactModel { ContactName = "a" } } }, RecoveryFormat.VCF) { SourceBackupPath = backup };
                case "calendar":
                    return new CalendarRecovery(new CalendarDataDAL(null) { CalendarItemList = { new CalendarModel { IsSelected = true, IsReminder = true, Summary = "a" } } }, RecoveryFormat.CSV) { SourceBackupPath = backup };
                default:
                    return new ReminderRecovery(new ReminderDataDAL(null) { ReminderItemList = { new CalendarModel { IsSelected = true, Summary = "a" } } }, RecoveryFormat.CSV) { SourceBackupPath = backup };
            }
        }

        [Theory]
        [InlineData("note")]
        [InlineData("call")]
        [InlineData("contact")]
        [InlineData("calendar")]
        [InlineData("reminder")]
        public void NothingSelectedOrNoExportFolderWritesNothing(string job)
        {
            string export = ExportScratch.NewExportFolder();
            // With no export path the run returns false, and no transfer folder is set.
            RecoveryCaches.CreateInstence().ViewSetExportPath = null;
            Assert.False(CreateJob(job, export).StartRecoveryData());
            Assert.Null(RecoveryCaches.CreateInstence().CurrTransferFolder);

            RecoveryCaches.CreateInstence().ViewSetExportPath = export;
            // With an export path but nothing to export, the run still returns false and writes no
            // file.
            Assert.False(CreateJob(job, export).StartRecoveryData());
            Assert.Empty(Directory.GetFiles(export, "*", SearchOption.AllDirectories));
        }
    }
}
