/*
 * Copies photos, thumbnails and photo videos straight from backup paths, with a null phone. The
 * export lands in RecoveryCaches.SaveRecoveryPath, a folder named Photos. A HEIC file also yields
 * a JPEG next to it, renamed with a "-1" suffix when its name is taken. When the date is kept,
 * both the copy and the JPEG get it as their last write time. A missing file falls back to its
 * thumbnail when one exists, and otherwise counts as a failure. Empty or null lists return false
 * and create no export folder.
 */
using ImageMagick;
using RecoveryBLL.RecoveryData.Photos;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.ExportScratch;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Photos, thumbnails and photo videos copied out of a backup, with no phone connected.
    /// </summary>
    public class PhotosBackupTests
    {
        /// <summary>
        /// A 16-pixel-wide HEIC shipped with the tests; the JPEG made from it must keep that width.
        /// </summary>
        private static readonly string Heic = Path.Combine(AppContext.BaseDirectory, "data", "photo16.heic");

        [Fact]
        public void PhotosAreCopiedAndAHeicAlsoGivesAJpeg()
        {
            RecoveryCaches caches = NewExport();
            PhotosRecovery recovery = new PhotosRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;

            // The phone argument is null, so each BackupPath is read as a local file.
            Assert.True(recovery.StartRecoveryPhotos(null, new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_1.JPG", BackupPath = BackupFile("jpeg") },
                new PhotoModel { Name = "IMG_2.HEIC", BackupPath = Heic },
            }, false));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("Photos", Path.GetFileName(folder));
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(folder, "IMG_1.JPG")));
            Assert.Equal(File.ReadAllBytes(Heic), File.ReadAllBytes(Path.Combine(folder, "IMG_2.HEIC")));
            // The HEIC keeps its bytes, and a JPEG with the same stem and a lowercase .jpg
            // extension is added beside it.
            using (MagickImage jpg = new MagickImage(Path.Combine(folder, "IMG_2.jpg")))
            {
                Assert.Equal((MagickFormat.Jpeg, 16u), (jpg.Format, jpg.Width));
            }
            // Two photos give one event at 50 and one at 100.
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void KeepingTheDateDatesCopyAndJpegAndAMissingFileFallsBackToTheThumbnail()
        {
            RecoveryCaches caches = NewExport();
            DateTime taken = new DateTime(2019, 5, 4, 3, 2, 1);
            PhotosRecovery recovery = new PhotosRecovery(null);

            Assert.True(recovery.StartRecoveryPhotos(null, new List<PhotoModel>
            {
                // This photo holds the name that the JPEG of the next one would take.
                new PhotoModel { Name = "IMG_3.jpg", BackupPath = BackupFile("other") },
                new PhotoModel { Name = "IMG_3.heic", BackupPath = Heic, CreateDateTime = taken },
                new PhotoModel { Name = "IMG_4.png", BackupPath = Heic + "-gone", BackupThumbnailPath = BackupFile("thumb") },
                new PhotoModel { Name = "IMG_5.png", BackupPath = Heic + "-gone" },
                new PhotoModel { Name = "IMG_6.png" },
            }, true));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("other", File.ReadAllText(Path.Combine(folder, "IMG_3.jpg")));
            // IMG_3.jpg is taken, so the HEIC's JPEG is written as IMG_3-1.jpg and still carries
            // the taken date.
            Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(folder, "IMG_3-1.jpg")));
            Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(folder, "IMG_3.heic")));
            // The photo file is gone, so its thumbnail is copied under the photo's name.
            Assert.Equal("thumb", File.ReadAllText(Path.Combine(folder, "IMG_4.png")));
            // IMG_3.jpg, IMG_3-1.jpg, IMG_3.heic and IMG_4.png; IMG_5 had neither a file nor a
            // thumbnail.
            Assert.Equal(4, Directory.GetFiles(folder).Length);
            // IMG_6 has no backup path and is left out of the total.
            Assert.Equal((4.0, 3, 1), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void ThumbnailsAndPhotoVideosAreCopiedAndMissingFilesCountAsFailures()
        {
            RecoveryCaches caches = NewExport();
            PhotosRecovery thumbs = new PhotosRecovery(null);
            PhotosRecovery videos = new PhotosRecovery(null);

            Assert.True(thumbs.StartRecoveryThumbnail(null, new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_7.jpg", BackupThumbnailPath = BackupFile("thumb 7") },
                new PhotoModel { Name = "IMG_8.jpg", BackupPath = "/DCIM/IMG_8.jpg" },
            }));
            Assert.Equal("thumb 7", File.ReadAllText(Path.Combine(caches.SaveRecoveryPath, "IMG_7.jpg")));
            Assert.True(videos.StartRecoveryPhotosVideo(new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_9.MOV", BackupPath = BackupFile("movie 9") },
                new PhotoModel { Name = "IMG_10.MOV", BackupPath = Heic + "-gone" },
            }));
            Assert.Equal("movie 9", File.ReadAllText(Path.Combine(caches.SaveRecoveryPath, "IMG_9.MOV")));
            Assert.Equal((1, 1, 1, 1), (thumbs.SuccessCount, thumbs.FailureCount, videos.SuccessCount, videos.FailureCount));
        }

        [Fact]
        public void AnEmptyListCopiesNothing()
        {
            RecoveryCaches caches = NewExport();
            PhotosRecovery recovery = new PhotosRecovery(null);
            // Every entry point returns false on an empty list, and on a null list for thumbnails.
            Assert.False(recovery.StartRecoveryPhotos(null, new List<PhotoModel>(), false));
            Assert.False(recovery.StartRecoveryThumbnail(null, null));
            Assert.False(recovery.StartRecoveryPhotosVideo(new List<PhotoModel>()));
            // The export folder that NewExport names is never created when there is nothing to
            // copy.
            Assert.False(Directory.Exists(caches.ViewSetExportPath));
        }
    }
}
