using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using RecoveryBLL.Utility;
using SqliteDAO.Model.AppDataModel;
using Xunit;

namespace RecoveryBLL.Tests;

/// <summary>
/// App documents, photos, audio and video copied out of a backup into a folder per app.
/// </summary>
public class AppBackupTests
{
    private static RecoveryCaches NewExport()
    {
        RecoveryCaches caches = RecoveryCaches.CreateInstence();
        caches.CleanCaches();
        caches.ViewSetExportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        return caches;
    }

    private static AppFileModel BackupFile(string folder, string name, string text)
    {
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, Guid.NewGuid().ToString("N"));
        File.WriteAllText(path, text);
        return new AppFileModel { FileName = name, FilePath = path };
    }

    [Fact]
    public void App_documents_are_copied_into_a_folder_per_app()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var apps = new List<AppModel>
        {
            new AppModel { AppName = "Notebook", FilesList = { BackupFile(backup, "a.txt", "A"), BackupFile(backup, "b.pdf", "B") } },
            new AppModel { AppName = "Reader", FilesList = { BackupFile(backup, "c.epub", "C") } },
        };
        var recovery = new AppRecovery(null);
        var progress = new List<double>();
        recovery.RecoveryProgressEvent += p => progress.Add(p);

        Assert.True(recovery.StartRecoveryAppData(apps, RecoveryDataEnum.AppDocument));

        string folder = caches.SaveRecoveryPath;
        Assert.Equal("AppDocument", Path.GetFileName(folder));
        Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "Notebook", "a.txt")));
        Assert.Equal("B", File.ReadAllText(Path.Combine(folder, "Notebook", "b.pdf")));
        Assert.Equal("C", File.ReadAllText(Path.Combine(folder, "Reader", "c.epub")));
        Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
        Assert.Equal((3, 0), (recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void App_photos_get_an_image_extension_and_unusable_files_count_as_failures()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var photos = new AppModel
        {
            FilesList =
            {
                BackupFile(backup, "plain", "1"),
                BackupFile(backup, "shot.PNG", "2"),
                BackupFile(backup, "live.heic", "3"),
                BackupFile(backup, "", "4"),
                new AppFileModel { FileName = "nopath.jpg" },
                new AppFileModel { FileName = "gone.jpg", FilePath = Path.Combine(backup, "gone") },
            },
        };
        var recovery = new AppRecovery(null);

        Assert.True(recovery.StartRecoveryAppData(new List<AppModel> { photos }, RecoveryDataEnum.AppPhotos));

        string folder = Path.Combine(caches.SaveRecoveryPath, "Unknown");
        Assert.Equal(new[] { "live.jpg", "plain.jpg", "shot.png" },
            Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        Assert.Equal("1", File.ReadAllText(Path.Combine(folder, "plain.jpg")));
        Assert.Equal((6.0, 3, 3), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void An_empty_list_or_a_skip_copies_nothing()
    {
        RecoveryCaches caches = NewExport();
        var recovery = new AppRecovery(null);
        Assert.False(recovery.StartRecoveryAppData(new List<AppModel>(), RecoveryDataEnum.AppVideo));
        Assert.False(recovery.StartRecoveryAppData(null, RecoveryDataEnum.AppAudio));
        Assert.False(Directory.Exists(caches.ViewSetExportPath));

        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var apps = new List<AppModel>
        {
            new AppModel { AppName = "Player", FilesList = { BackupFile(backup, "a.mp3", "A"), BackupFile(backup, "b.mp3", "B") } },
            new AppModel { AppName = "Tuner", FilesList = { BackupFile(backup, "c.mp3", "C") } },
        };
        recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;
        Assert.True(recovery.StartRecoveryAppData(apps, RecoveryDataEnum.AppAudio));
        Assert.Equal(new[] { "Player" }, Directory.GetDirectories(caches.SaveRecoveryPath).Select(Path.GetFileName));
        Assert.Equal(new[] { "a.mp3" }, Directory.GetFiles(Path.Combine(caches.SaveRecoveryPath, "Player")).Select(Path.GetFileName));
        Assert.Equal((1, 2), (recovery.SuccessCount, recovery.FailureCount));
    }
}
