using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests;

/// <summary>
/// Selected voicemails copied out of a backup as files.
/// </summary>
public class VoiceMailExportTests
{
    private static RecoveryCaches NewExport()
    {
        RecoveryCaches caches = RecoveryCaches.CreateInstence();
        caches.CleanCaches();
        caches.ViewSetExportPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        return caches;
    }

    private static VoiceMailModel Mail(string backup, string name, string text, bool selected)
    {
        Directory.CreateDirectory(backup);
        string path = Path.Combine(backup, Guid.NewGuid().ToString("N"));
        File.WriteAllText(path, text);
        return new VoiceMailModel { FileName = name, FilePath = path, IsSelected = selected };
    }

    [Fact]
    public void Selected_voicemails_are_copied_under_their_file_names()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var dal = new VoiceMailDataDAL(null);
        dal.VoiceMailList.Add(Mail(backup, "5.amr", "five", true));
        dal.VoiceMailList.Add(Mail(backup, "6.amr", "six", false));
        dal.VoiceMailList.Add(Mail(backup, "5.amr", "other five", true));
        var recovery = new VoiceMailRecovery(dal, RecoveryFormat.File);
        var progress = new List<double>();
        recovery.RecoveryProgressEvent += p => progress.Add(p);

        Assert.True(recovery.StartRecoveryData());

        string folder = caches.SaveRecoveryPath;
        Assert.Equal("VoiceMail", Path.GetFileName(folder));
        Assert.Equal("five", File.ReadAllText(Path.Combine(folder, "5.amr")));
        Assert.Equal("other five", File.ReadAllText(Path.Combine(folder, "5-1.amr")));
        Assert.Equal(2, Directory.GetFiles(folder).Length);
        Assert.Equal(new[] { 50.0, 100.0 }, progress);
        Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
    }

    [Fact]
    public void No_selection_copies_nothing_and_a_missing_file_or_a_skip_counts_as_failure()
    {
        RecoveryCaches caches = NewExport();
        string backup = Path.Combine(caches.ViewSetExportPath, "backup");
        var dal = new VoiceMailDataDAL(null);
        dal.VoiceMailList.Add(Mail(backup, "1.amr", "one", false));
        Assert.False(new VoiceMailRecovery(dal, RecoveryFormat.File).StartRecoveryData());
        Assert.Null(caches.CurrTransferFolder);

        dal.VoiceMailList.Clear();
        dal.VoiceMailList.Add(new VoiceMailModel { FileName = "2.amr", FilePath = Path.Combine(backup, "gone"), IsSelected = true });
        dal.VoiceMailList.Add(Mail(backup, "3.amr", "three", true));
        dal.VoiceMailList.Add(Mail(backup, "4.amr", "four", true));
        var recovery = new VoiceMailRecovery(dal, RecoveryFormat.File);
        recovery.RecoveryProgressEvent += p => recovery.IsSkip = p > 50;
        Assert.True(recovery.StartRecoveryData());

        Assert.Equal(new[] { "3.amr" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
        Assert.Equal((1, 2), (recovery.SuccessCount, recovery.FailureCount));
    }
}
