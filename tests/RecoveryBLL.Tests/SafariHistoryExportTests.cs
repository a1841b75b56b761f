/*
 * Exports selected Safari history, both live and deleted entries, to HTML or CSV in the export
 * folder. A DAL opened on a null path serves only as a holder for the two lists. The tests check
 * the file content, the success and failure counts, and the progress. A save that fails counts
 * every entry as failed. With no export folder or nothing selected, the run returns false. Setting
 * IsSkip from the progress handler keeps the rows written so far.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class SafariHistoryExportTests
    {
        /// <summary>
        /// Three entries: one selected live, one unselected live, and one selected deleted. Two are
        /// exported.
        /// </summary>
        private static SafariHistoryDataDAL FilledDal()
        {
            SafariHistoryDataDAL dal = new SafariHistoryDataDAL(null);
            dal.SafariHistoryList.Add(new SafariHistoryModel { Title = "Maps", RedirectDistinationUrl = "https://maps.example/", IsSelected = true });
            dal.SafariHistoryList.Add(new SafariHistoryModel { Title = "Hidden", RedirectDistinationUrl = "https://hidden.example/" });
            dal.SafariHistoryDelItemList.Add(new SafariHistoryModel { Title = "Gone", RedirectDistinationUrl = "https://gone.example/", IsSelected = true, IsDeleteData = true });
            return dal;
        }

        [Fact]
        public void HtmlWritesTheSelectedLiveAndDeletedHistory()
        {
            ExportScratch.NewExportFolder();
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(FilledDal(), RecoveryFormat.HTML);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            string html = File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.SafariHistory, "SafariHistory.html"));
            Assert.Contains("<title>SafariHistory</title>", html);
            Assert.Contains("<a href=\"https://maps.example/\"", html);
            Assert.Contains("https://gone.example/", html);
            // The unselected live entry is left out.
            Assert.DoesNotContain("Hidden", html);
            Assert.Equal(2, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
            // One event per selected entry: 1/2 and 2/2 of 100.
            Assert.Equal(new[] { 50.0, 100 }, progress);
        }

        [Fact]
        public void CsvWritesAHeadAndARowPerSelectedEntry()
        {
            ExportScratch.NewExportFolder();
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(FilledDal(), RecoveryFormat.CSV);

            Assert.True(recovery.StartRecoveryData());

            // A head row, then the live entry before the deleted one.
            Assert.Equal(new[] { "Title,Url", "Maps,https://maps.example/", "Gone,https://gone.example/" },
                File.ReadAllLines(ExportFolder.TypeFolder(RecoveryDataEnum.SafariHistory, "SafariHistory.csv")));
            Assert.Equal(2, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, "SafariHistory.html")]
        [InlineData(RecoveryFormat.CSV, "SafariHistory.csv")]
        public void AFailedSaveReturnsFalseAndCountsEveryEntryAsFailed(RecoveryFormat format, string fileName)
        {
            ExportScratch.NewExportFolder();
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(FilledDal(), format);
            // Another file takes the export's name while the entries are gathered, so the save fails.
            recovery.RecoveryProgressEvent += p => File.WriteAllText(ExportFolder.TypeFolder(RecoveryDataEnum.SafariHistory, fileName), "other");

            Assert.False(recovery.StartRecoveryData());
            // Both selected entries fail; none succeed.
            Assert.Equal((0, 2), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void ExportReturnsFalseWithoutExportFolderOrSelection()
        {
            // With the caches cleaned there is no export folder, so nothing is exported.
            RecoveryCaches.CreateInstence().CleanCaches();
            Assert.False(new SafariHistoryRecovery(FilledDal(), RecoveryFormat.CSV).StartRecoveryData());

            ExportScratch.NewExportFolder();
            SafariHistoryDataDAL dal = FilledDal();
            dal.SafariHistoryList.ForEach(h => h.IsSelected = false);
            dal.SafariHistoryDelItemList.ForEach(h => h.IsSelected = false);
            // With nothing selected, the run returns false and leaves the transfer folder without
            // files.
            Assert.False(new SafariHistoryRecovery(dal, RecoveryFormat.HTML).StartRecoveryData());
            Assert.Empty(Directory.GetFiles(RecoveryCaches.CreateInstence().CurrTransferFolder, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SkipSavesTheRowsSoFarAndCountsTheRestAsFailed()
        {
            ExportScratch.NewExportFolder();
            SafariHistoryRecovery recovery = new SafariHistoryRecovery(FilledDal(), RecoveryFormat.CSV);
            // Skip is set on the first event, and the first row is still written.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;

            Assert.True(recovery.StartRecoveryData());

            // The file is saved with the rows so far; the run returns true and the rest count as
            // failed.
            Assert.Equal(new[] { "Title,Url", "Maps,https://maps.example/" }, File.ReadAllLines(ExportFolder.TypeFolder(RecoveryDataEnum.SafariHistory, "SafariHistory.csv")));
            Assert.Equal(1, recovery.SuccessCount);
            Assert.Equal(1, recovery.FailureCount);
        }
    }
}
