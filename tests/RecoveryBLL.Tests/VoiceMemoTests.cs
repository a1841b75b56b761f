using RecoveryBLL.RecoveryData.VoiceMemo;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests;

/// <summary>
/// Voice memos copied out of a backup.
/// </summary>
public class VoiceMemoTests
{
    private static RecoveryCaches NewExport()
    {
        RecoveryCaches caches = RecoveryCaches.CreateInstence();
        caches.CleanCaches();
        caches.ViewSetExportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        return caches;
    }

    private static VoiceMemoModel Memo(string backup, string name, string path, string text)
    {
        Directory.CreateDirectory(backup);
        string realPath = Path.Combine(backup, Guid.NewGuid().ToString("N"));
        File.WriteAllText(realPath, text);
        return new VoiceMemoModel { Name = name, Path = path, RealPath = realPath };
    }

    [Fact]
    public void Memos_are_copied_named_by_their_label_with_the_extension_of_their_phone_path()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var memos = new List<VoiceMemoModel>
        {
            Memo(backup, "Meeting", "Media/Recordings/20150302 101010.m4a", "meeting"),
            Memo(backup, "Song idea", "Media/Recordings/20150303 090000.m4a", "song"),
        };
        var recovery = new VoiceMemoRecovery(null);
        var progress = new List<double>();
        recovery.RecoveryProgressEvent += p => progress.Add(p);

        Assert.True(recovery.StartRecoveryPhotos(memos));

        string folder = caches.SaveRecoveryPath;
        Assert.Equal("VoiceMemo", Path.GetFileName(folder));
        Assert.Equal("meeting", File.ReadAllText(Path.Combine(folder, "Meeting.m4a")));
        Assert.Equal("song", File.ReadAllText(Path.Combine(folder, "Song idea.m4a")));
        Assert.Equal(new[] { 50.0, 100.0 }, progress);
        Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void An_empty_list_copies_nothing_and_missing_files_count_as_the_code_says()
    {
        RecoveryCaches caches = NewExport();
        var recovery = new VoiceMemoRecovery(null);
        Assert.False(recovery.StartRecoveryPhotos(new List<VoiceMemoModel>()));
        Assert.False(recovery.StartRecoveryPhotos(null));
        Assert.False(Directory.Exists(caches.ViewSetExportPath));

        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var memos = new List<VoiceMemoModel>
        {
            Memo(backup, "Kept", "Media/Recordings/1.m4a", "kept"),
            new VoiceMemoModel { Name = "Gone", Path = "Media/Recordings/2.m4a", RealPath = Path.Combine(backup, "gone") },
            // no file in the backup: left out of the total, though still tried
            new VoiceMemoModel { Name = "Unknown", Path = "Media/Recordings/3.m4a" },
        };
        Assert.True(recovery.StartRecoveryPhotos(memos));
        Assert.Equal(new[] { "Kept.m4a" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
        Assert.Equal((2.0, 1, 1), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
    }
}
