/*
 * Tests that selected voicemails are copied from backup file paths into a "VoiceMail" export
 * folder. NewExport sets up the export caches the recovery writes into, and BackupFile writes a
 * scratch file holding the given text and returns its path. The checks cover copied contents,
 * renaming on a repeated name, progress after each selected item, and the success and failure
 * counts.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.ExportScratch;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Selected voicemails copied out of a backup as files.
    /// </summary>
    public class VoiceMailExportTests
    {
        /// <summary>
        /// Builds a voicemail that starts out selected, so a test only passes false for one it
        /// wants left out.
        /// </summary>
        private static VoiceMailModel Mail(string name, string path, bool selected = true)
        {
            return new VoiceMailModel { FileName = name, FilePath = path, IsSelected = selected };
        }

        [Fact]
        public void SelectedVoicemailsAreCopiedUnderTheirFileNames()
        {
            RecoveryCaches caches = NewExport();
            VoiceMailDataDAL dal = new VoiceMailDataDAL(null);
            // Two selected items share the name "5.amr" and "6.amr" is not selected, so only two
            // files should come out of three items.
            dal.VoiceMailList.AddRange(new[]
            {
                Mail("5.amr", BackupFile("five")), Mail("6.amr", BackupFile("six"), false), Mail("5.amr", BackupFile("other five")),
            });
            VoiceMailRecovery recovery = new VoiceMailRecovery(dal, RecoveryFormat.File);
            List<double> progress = new List<double>();
            // Each progress value raised during the copy is recorded so the sequence can be
            // compared afterwards.
            recovery.RecoveryProgressEvent += progress.Add;

            Assert.True(recovery.StartRecoveryData());

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("VoiceMail", Path.GetFileName(folder));
            Assert.Equal("five", File.ReadAllText(Path.Combine(folder, "5.amr")));
            // The second "5.amr" gets "-1" before its extension rather than overwriting the first.
            Assert.Equal("other five", File.ReadAllText(Path.Combine(folder, "5-1.amr")));
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            // Progress counts only selected items: 1 of 2 is 50 and 2 of 2 is 100.
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void NoSelectionCopiesNothingAndAMissingFileOrASkipCountsAsFailure()
        {
            RecoveryCaches caches = NewExport();
            VoiceMailDataDAL dal = new VoiceMailDataDAL(null);
            dal.VoiceMailList.Add(Mail("1.amr", BackupFile("one"), false));
            // With nothing selected the recovery reports false and never creates the export
            // folder.
            Assert.False(new VoiceMailRecovery(dal, RecoveryFormat.File).StartRecoveryData());
            Assert.False(Directory.Exists(caches.ViewSetExportPath));

            // The "-gone" suffix points at no written file, so the first of these copies fails.
            dal.VoiceMailList.AddRange(new[] { Mail("2.amr", BackupFile("") + "-gone"), Mail("3.amr", BackupFile("three")), Mail("4.amr", BackupFile("four")) });
            VoiceMailRecovery recovery = new VoiceMailRecovery(dal, RecoveryFormat.File);
            // The handler turns IsSkip on once progress passes 50, so the third selected item,
            // which comes after two reports, is skipped.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = p > 50;
            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "3.amr" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
            // The missing file and the skipped item are both failures, and only "3.amr" succeeds.
            Assert.Equal((1, 2), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
