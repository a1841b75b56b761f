/*
 * Checks how AppRecovery copies app files out of a backup. Each test starts a fresh export through
 * ExportScratch, then hands StartRecoveryAppData a list of apps, each holding backup files,
 * together with a data kind. It then reads back the folders written under the export's save path.
 * The assertions pin one folder per app, the renaming of photos, the progress raised after each
 * file, the success and failure counts, and how an empty list and a skip request end the run.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using RecoveryBLL.Utility;
using SqliteDAO.Model.AppDataModel;
using Xunit;
using static RecoveryBLL.Tests.ExportScratch;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// App documents, photos, audio and video copied out of a backup into a folder per app.
    /// </summary>
    public class AppBackupTests
    {
        /// <summary>
        /// Pairs a file name with a backup file holding the given text, so each copy can be checked
        /// by its content alone.
        /// </summary>
        private static AppFileModel AppFile(string name, string text)
        {
            return new AppFileModel { FileName = name, FilePath = BackupFile(text) };
        }

        private static string Read(params string[] path)
        {
            return File.ReadAllText(Path.Combine(path));
        }

        [Fact]
        public void AppDocumentsAreCopiedIntoAFolderPerApp()
        {
            RecoveryCaches caches = NewExport();
            // Each run reports progress through RecoveryProgressEvent, and its counts are read
            // back after the run returns.
            AppRecovery recovery = new AppRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;

            Assert.True(recovery.StartRecoveryAppData(new List<AppModel>
            {
                new AppModel { AppName = "Notebook", FilesList = { AppFile("a.txt", "A"), AppFile("b.pdf", "B") } },
                new AppModel { AppName = "Reader", FilesList = { AppFile("c.epub", "C") } },
            }, RecoveryDataEnum.AppDocument));

            string folder = caches.SaveRecoveryPath;
            // The save folder is named after the data kind, here AppDocument, and each app gets
            // its own folder inside it.
            Assert.Equal("AppDocument", Path.GetFileName(folder));
            Assert.Equal("AB", Read(folder, "Notebook", "a.txt") + Read(folder, "Notebook", "b.pdf"));
            Assert.Equal("C", Read(folder, "Reader", "c.epub"));
            // Progress is the share of files done, in percent with two decimals: 1 of 3 gives
            // 33.33, 2 of 3 gives 66.67 and 3 of 3 gives 100.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
            Assert.Equal((3, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void AppPhotosGetAnImageExtensionAndUnusableFilesCountAsFailures()
        {
            RecoveryCaches caches = NewExport();
            AppRecovery recovery = new AppRecovery(null);
            // This app has no name, and its files are expected under a folder named Unknown.
            AppModel photos = new AppModel
            {
                FilesList =
                {
                    AppFile("plain", "1"), AppFile("shot.PNG", "2"), AppFile("live.heic", "3"), AppFile("", "4"),
                    new AppFileModel { FileName = "nopath.jpg" },
                    new AppFileModel { FileName = "gone.jpg", FilePath = BackupFile("") + "-gone" },
                },
            };

            Assert.True(recovery.StartRecoveryAppData(new List<AppModel> { photos }, RecoveryDataEnum.AppPhotos));

            string folder = Path.Combine(caches.SaveRecoveryPath, "Unknown");
            // A name without an extension gets .jpg, an upper-case .PNG becomes .png, and .heic
            // becomes .jpg.
            Assert.Equal(new[] { "live.jpg", "plain.jpg", "shot.png" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
            Assert.Equal("1", Read(folder, "plain.jpg"));
            // The empty name, the missing path and the path to no file each count as a failure, so
            // 3 of the 6 files fail and TotalCount stays 6.
            Assert.Equal((6.0, 3, 3), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void AnEmptyListCopiesNothingAndASkipStopsAfterTheCurrentFile()
        {
            RecoveryCaches caches = NewExport();
            AppRecovery recovery = new AppRecovery(null);
            // An empty list returns false without creating the export folder.
            Assert.False(recovery.StartRecoveryAppData(new List<AppModel>(), RecoveryDataEnum.AppVideo));
            Assert.False(Directory.Exists(caches.ViewSetExportPath));

            // IsSkip is set from the first progress report, so a.mp3 is finished. Then b.mp3 and
            // the whole Tuner app are left, and the two files not copied count as failures.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;
            Assert.True(recovery.StartRecoveryAppData(new List<AppModel>
            {
                new AppModel { AppName = "Player", FilesList = { AppFile("a.mp3", "A"), AppFile("b.mp3", "B") } },
                new AppModel { AppName = "Tuner", FilesList = { AppFile("c.mp3", "C") } },
            }, RecoveryDataEnum.AppAudio));
            Assert.Equal(new[] { "Player" }, Directory.GetDirectories(caches.SaveRecoveryPath).Select(Path.GetFileName));
            Assert.Equal(new[] { "a.mp3" }, Directory.GetFiles(Path.Combine(caches.SaveRecoveryPath, "Player")).Select(Path.GetFileName));
            Assert.Equal((1, 2), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
