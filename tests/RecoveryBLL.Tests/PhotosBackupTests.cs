using ImageMagick;
using RecoveryBLL.RecoveryData.Photos;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests;

/// <summary>
/// Photos, thumbnails and photo videos copied out of a backup, with no phone connected.
/// </summary>
public class PhotosBackupTests
{
    private static readonly string Heic = Path.Combine(AppContext.BaseDirectory, "data", "photo16.heic");

    private static string NewBackupFile(string dir, string name, string text)
    {
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    private static RecoveryCaches NewExport()
    {
        RecoveryCaches caches = RecoveryCaches.CreateInstence();
        caches.CleanCaches();
        caches.ViewSetExportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        return caches;
    }

    [Fact]
    public void Photos_are_copied_from_the_backup_and_a_heic_also_gives_a_jpeg()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var photos = new List<PhotoModel>
        {
            new PhotoModel { Name = "IMG_1.JPG", BackupPath = NewBackupFile(backup, "aa11", "jpeg bytes") },
            new PhotoModel { Name = "IMG_2.HEIC", BackupPath = Heic },
        };
        var recovery = new PhotosRecovery(null);
        var progress = new List<double>();
        recovery.RecoveryProgressEvent += p => progress.Add(p);

        Assert.True(recovery.StartRecoveryPhotos(null, photos, false));

        string folder = caches.SaveRecoveryPath;
        Assert.Equal("Photos", Path.GetFileName(folder));
        Assert.Equal("jpeg bytes", File.ReadAllText(Path.Combine(folder, "IMG_1.JPG")));
        Assert.Equal(File.ReadAllBytes(Heic), File.ReadAllBytes(Path.Combine(folder, "IMG_2.HEIC")));
        using (var jpg = new MagickImage(Path.Combine(folder, "IMG_2.jpg")))
        {
            Assert.Equal(MagickFormat.Jpeg, jpg.Format);
            Assert.Equal(16u, jpg.Width);
        }
        Assert.Equal(new[] { 50.0, 100.0 }, progress);
        Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void Keeping_the_creation_date_falls_back_to_the_thumbnail_and_dates_the_jpeg()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        DateTime taken = new DateTime(2019, 5, 4, 3, 2, 1);
        var photos = new List<PhotoModel>
        {
            // an exported photo already holds the name that the JPEG would take
            new PhotoModel { Name = "IMG_3.jpg", BackupPath = NewBackupFile(backup, "bb22", "other photo") },
            new PhotoModel { Name = "IMG_3.heic", BackupPath = Heic, CreateDateTime = taken },
            new PhotoModel { Name = "IMG_4.png", BackupPath = Path.Combine(backup, "gone"),
                BackupThumbnailPath = NewBackupFile(backup, "thumb4", "thumbnail"), CreateDateTime = taken },
            new PhotoModel { Name = "IMG_5.png", BackupPath = Path.Combine(backup, "gone") },
            new PhotoModel { Name = "IMG_6.png" },
        };
        var recovery = new PhotosRecovery(null);

        Assert.True(recovery.StartRecoveryPhotos(null, photos, true));

        string folder = caches.SaveRecoveryPath;
        Assert.Equal("other photo", File.ReadAllText(Path.Combine(folder, "IMG_3.jpg")));
        Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(folder, "IMG_3-1.jpg")));
        Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(folder, "IMG_3.heic")));
        Assert.Equal("thumbnail", File.ReadAllText(Path.Combine(folder, "IMG_4.png")));
        Assert.Equal(taken, File.GetLastWriteTime(Path.Combine(folder, "IMG_4.png")));
        Assert.False(File.Exists(Path.Combine(folder, "IMG_5.png")));
        // IMG_6 has no backup path and is left out of the total
        Assert.Equal((4.0, 3, 1), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void Thumbnails_and_photo_videos_are_copied_and_missing_files_count_as_failures()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var thumbs = new List<PhotoModel>
        {
            new PhotoModel { Name = "IMG_7.jpg", BackupThumbnailPath = NewBackupFile(backup, "t7", "thumb 7") },
            new PhotoModel { Name = "IMG_8.jpg", BackupPath = "/DCIM/IMG_8.jpg" },
        };
        var videos = new List<PhotoModel>
        {
            new PhotoModel { Name = "IMG_9.MOV", BackupPath = NewBackupFile(backup, "v9", "movie 9") },
            new PhotoModel { Name = "IMG_10.MOV", BackupPath = Path.Combine(backup, "gone") },
        };
        var thumbRecovery = new PhotosRecovery(null);
        var videoRecovery = new PhotosRecovery(null);

        Assert.True(thumbRecovery.StartRecoveryThumbnail(null, thumbs));
        string thumbFolder = caches.SaveRecoveryPath;
        Assert.True(videoRecovery.StartRecoveryPhotosVideo(videos));

        Assert.Equal("thumb 7", File.ReadAllText(Path.Combine(thumbFolder, "IMG_7.jpg")));
        Assert.Equal("Thumbnail", Path.GetFileName(thumbFolder));
        Assert.Equal((1, 1), (thumbRecovery.SuccessCount, thumbRecovery.FailureCount));
        Assert.Equal("movie 9", File.ReadAllText(Path.Combine(caches.SaveRecoveryPath, "IMG_9.MOV")));
        Assert.Equal("PhotoVideos", Path.GetFileName(caches.SaveRecoveryPath));
        Assert.Equal((1, 1), (videoRecovery.SuccessCount, videoRecovery.FailureCount));
    }

    [Fact]
    public void An_empty_list_or_a_skip_copies_nothing()
    {
        RecoveryCaches caches = NewExport();
        var recovery = new PhotosRecovery(null);
        Assert.False(recovery.StartRecoveryPhotos(null, new List<PhotoModel>(), false));
        Assert.False(recovery.StartRecoveryThumbnail(null, null));
        Assert.False(recovery.StartRecoveryPhotosVideo(new List<PhotoModel>()));
        Assert.False(Directory.Exists(caches.ViewSetExportPath));

        var photos = new List<PhotoModel>
        {
            new PhotoModel { Name = "a.mov", BackupPath = Heic },
            new PhotoModel { Name = "b.mov", BackupPath = Heic },
        };
        recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;
        Assert.True(recovery.StartRecoveryPhotosVideo(photos));
        Assert.Equal(new[] { "a.mov" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
        Assert.Equal((1, 1), (recovery.SuccessCount, recovery.FailureCount));
    }
}
