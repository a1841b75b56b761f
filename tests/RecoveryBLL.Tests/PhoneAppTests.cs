/*
 * Checks that AppRecovery, given an iPhone over a local folder that plays the phone, copies each
 * listed app file into the export folder under a folder named after the app. The test also checks
 * the total count and the progress events raised along the way.
 */
using DeviceConnector;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using SqliteDAO.Model.AppDataModel;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class PhoneAppTests
    {
        [Fact]
        public void StartRecoveryAppDataCopiesTheFilesOffThePhone()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/Documents/report.pdf", "pdf");
            PhoneTestHelp.Put(phone, "/Documents/sub/notes.txt", "txt");
            AppModel app = new AppModel { AppName = "Reader" };
            app.FilesList.Add(new AppFileModel { FileName = "report.pdf", FilePath = "/Documents/report.pdf" });
            app.FilesList.Add(new AppFileModel { FileName = "notes.txt", FilePath = "/Documents/sub/notes.txt" });
            app.FilesList.Add(new AppFileModel { FileName = "gone.txt", FilePath = "/Documents/gone.txt" });
            // No DAL is passed; the phone alone is the source of the files.
            AppRecovery recovery = new AppRecovery(null) { iphone = new iPhone(phone) };
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryAppData(new List<AppModel> { app }, RecoveryDataEnum.AppDocument));

            // Files from nested device folders still land flat in the app's folder.
            Assert.Equal("pdf", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.AppDocument, "Reader", "report.pdf")));
            Assert.Equal("txt", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.AppDocument, "Reader", "notes.txt")));
            // A path that is not on the phone copies nothing.
            Assert.Equal(2, Directory.GetFiles(ExportFolder.TypeFolder(RecoveryDataEnum.AppDocument, "Reader")).Length);
            // The missing file still counts toward the total.
            Assert.Equal(3, (int)recovery.TotalCount);
            // One event per file, including the missing one: 1/3, 2/3 and 3/3 of 100, rounded to
            // two places.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
        }
    }
}
