/*
 * Copies photos off a folder that plays the phone, both through an iPhone and through an
 * SFTPClient, into the export folder. The tests check the copied content, the creation date when
 * it is kept, the total, success and failure counts, and the progress. They also cover the
 * thumbnail path, which falls back to the full-size file on the phone when the thumbnail file is
 * missing. A null SFTP client copies nothing and counts every listed photo as failed, yet the call
 * still returns true.
 */
using DeviceConnector;
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.Photos;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class PhonePhotosTests
    {
        /// <summary>
        /// The date is compared with the copied file's creation time to see whether keepCreateDate
        /// was honoured.
        /// </summary>
        private static readonly DateTime Taken = new DateTime(2019, 5, 4, 10, 30, 0);

        /// <summary>
        /// Puts two files on the phone and returns four models. Two are on the phone. IMG_0003 has
        /// a path with no file behind it. NoPath.JPG has no BackupPath at all, so it is not counted
        /// in the total.
        /// </summary>
        private static List<PhotoModel> PhotosOnPhone(string phone)
        {
            PhoneTestHelp.Put(phone, "/DCIM/100APPLE/IMG_0001.JPG", "one");
            PhoneTestHelp.Put(phone, "/DCIM/100APPLE/IMG_0002.PNG", "two");
            return new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0001.JPG", Type = PhotoType.UserAsset, BackupPath = "/DCIM/100APPLE/IMG_0001.JPG", CreateDateTime = Taken },
                new PhotoModel { Name = "IMG_0002.PNG", Type = PhotoType.UserAsset, BackupPath = "/DCIM/100APPLE/IMG_0002.PNG", CreateDateTime = Taken },
                new PhotoModel { Name = "IMG_0003.JPG", Type = PhotoType.UserAsset, BackupPath = "/DCIM/100APPLE/IMG_0003.JPG", CreateDateTime = Taken },
                new PhotoModel { Name = "NoPath.JPG", Type = PhotoType.UserAsset },
            };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartRecoveryPhotosCopiesUserAssetsOffThePhone(bool keepCreateDate)
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhotosRecovery recovery = new PhotosRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryPhotos(new iPhone(phone), PhotosOnPhone(phone), keepCreateDate));

            string first = ExportFolder.TypeFolder(RecoveryDataEnum.Photos, "IMG_0001.JPG");
            Assert.Equal("one", File.ReadAllText(first));
            Assert.Equal("two", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Photos, "IMG_0002.PNG")));
            Assert.False(File.Exists(ExportFolder.TypeFolder(RecoveryDataEnum.Photos, "IMG_0003.JPG")));
            // Only when the date is kept does the creation time equal Taken; otherwise it is the
            // copy's own time.
            Assert.Equal(keepCreateDate, File.GetCreationTime(first) == Taken);
            // IMG_0003.JPG is not on the phone: nothing is copied and it counts as failed.
            Assert.Equal((3, 2, 1), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
            // Three counted photos give thirds; NoPath.JPG raises no event.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
        }

        [Fact]
        public void StartRecoveryThumbnailFallsBackToThePhoneWithoutAThumbnail()
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhoneTestHelp.Put(phone, "/DCIM/100APPLE/IMG_0001.JPG", "full size");
            string thumb = PhoneTestHelp.Put(TestBackup.NewFolder(), "/thumbs/5003.JPG", "thumb");
            List<PhotoModel> photos = new List<PhotoModel>
            {
                new PhotoModel { Name = "IMG_0001.JPG", BackupPath = "/DCIM/100APPLE/IMG_0001.JPG", BackupThumbnailPath = thumb + ".missing" },
                new PhotoModel { Name = "IMG_0002.JPG", BackupPath = "/DCIM/100APPLE/IMG_0002.JPG", BackupThumbnailPath = thumb },
            };
            PhotosRecovery recovery = new PhotosRecovery(null);

            Assert.True(recovery.StartRecoveryThumbnail(new iPhone(phone), photos));

            Assert.Equal("full size", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Thumbnail, "IMG_0001.JPG")));
            Assert.Equal("thumb", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Thumbnail, "IMG_0002.JPG")));
            // Both photos count as successes: one through the fallback, one through the thumbnail.
            Assert.Equal((2, 2, 0), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartRecoverySftpPhotosDownloadsThroughTheClient(bool keepCreateDate)
        {
            ExportScratch.NewExportFolder();
            string phone = TestBackup.NewFolder();
            PhotosRecovery recovery = new PhotosRecovery(null);

            // The SFTPClient is built on the same folder, so it downloads the same two files.
            Assert.True(recovery.StartRecoverySftpPhotos(new SFTPClient(phone), PhotosOnPhone(phone), keepCreateDate));

            string first = ExportFolder.TypeFolder(RecoveryDataEnum.Photos, "IMG_0001.JPG");
            Assert.Equal("one", File.ReadAllText(first));
            Assert.Equal("two", File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Photos, "IMG_0002.PNG")));
            Assert.Equal(keepCreateDate, File.GetCreationTime(first) == Taken);
            // The file that is not on the phone counts as failed.
            Assert.Equal((3, 2, 1), ((int)recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));

            ExportScratch.NewExportFolder();
            recovery = new PhotosRecovery(null);
            // With no client, nothing is downloaded. All three photos with a path fail, yet the
            // call still returns true.
            Assert.True(recovery.StartRecoverySftpPhotos(null, PhotosOnPhone(phone), keepCreateDate));
            Assert.Empty(Directory.GetFiles(ExportFolder.TypeFolder(RecoveryDataEnum.Photos)));
            Assert.Equal((0, 3), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
