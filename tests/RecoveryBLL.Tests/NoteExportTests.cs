/*
 * Checks how NoteRecovery exports selected live and deleted notes as HTML, CSV or text, writing
 * one file per note and then copying note attachments into NoteAttach, with the progress values
 * and counts this gives.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class NoteExportTests
    {
        /// <summary>
        /// A live note with an attachment, an unselected note and a deleted note.
        /// </summary>
        internal static NoteDataDAL FillDal(string attachmentPath)
        {
            NoteDataDAL dal = new NoteDataDAL(null);
            // The content holds markup and an entity so that each format row can show how it
            // renders them.
            NoteModel live = new NoteModel { IsSelected = true, Title = "Shopping", Content = "<div>milk &amp; eggs</div>", ModifyDateText = "2020-01-02" };
            live.AttachmentList.Add(new NoteAttachment { FileName = "photo.jpg", BackUpFilePath = attachmentPath });
            dal.NoteItemList.Add(live);
            // This note is not selected and gets no file.
            dal.NoteItemList.Add(new NoteModel { Title = "Unselected", Content = "x" });
            // Deleted notes come from NoteDelItemList and are exported beside the live ones.
            dal.NoteDelItemList.Add(new NoteModel { IsSelected = true, IsDeleteData = true, Title = "Gone", Content = "old text" });
            return dal;
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, ".html", "milk &amp; eggs")]
        [InlineData(RecoveryFormat.CSV, ".csv", "Shopping,2020-01-02,milk & eggs")]
        [InlineData(RecoveryFormat.TEXT, ".txt", "Shopping\t2020-01-02\tmilk & eggs")]
        public void WritesAFilePerSelectedNoteThenTheAttachments(RecoveryFormat format, string extension, string expected)
        {
            string export = ExportScratch.NewExportFolder();
            string attachment = Path.Combine(export, "backup-file");
            File.WriteAllText(attachment, "jpeg bytes");
            NoteRecovery recovery = new NoteRecovery(FillDal(attachment), format);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Gone" + extension, "Shopping" + extension }, ExportFolder.Files(RecoveryDataEnum.Note));
            Assert.Contains(expected, File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Note), "Shopping" + extension)));
            Assert.Contains("old text", File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Note), "Gone" + extension)));
            // Two notes are exported, so progress reads 50.0 after the first and 100.0 after the
            // second; the attachment copy adds no progress value.
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
            // The attachment's source file is named backup-file, but the copy takes the model's
            // FileName, photo.jpg.
            Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Note), "NoteAttach", "photo.jpg")));
        }
    }
}
