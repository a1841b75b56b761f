/*
 * Tests that voice memos are copied from backup file paths into a "VoiceMemo" export folder and
 * named after their label. Each file takes its extension from the memo's path on the phone. The
 * tests check the progress values, which are rounded to two decimals, and count missing or null
 * source paths as failures.
 */
using RecoveryBLL.RecoveryData.VoiceMemo;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.ExportScratch;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Voice memos copied out of a backup.
    /// </summary>
    public class VoiceMemoTests
    {
        /// <summary>
        /// Puts the phone path under "Media/Recordings/", so only the file name part varies between
        /// tests.
        /// </summary>
        private static VoiceMemoModel Memo(string name, string path, string realPath)
        {
            // RealPath is where the backed-up file sits on disk, and it is the file that gets
            // copied.
            return new VoiceMemoModel { Name = name, Path = "Media/Recordings/" + path, RealPath = realPath };
        }

        [Fact]
        public void MemosAreNamedByTheirLabelWithTheExtensionOfTheirPhonePath()
        {
            RecoveryCaches caches = NewExport();
            VoiceMemoRecovery recovery = new VoiceMemoRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;

            // StartRecoveryPhotos is the entry point this recovery uses for memo lists.
            Assert.True(recovery.StartRecoveryPhotos(new List<VoiceMemoModel>
            {
                Memo("Meeting", "20150302 101010.m4a", BackupFile("meeting")),
                Memo("Song idea", "20150303 090000.m4a", BackupFile("song")),
            }));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("VoiceMemo", Path.GetFileName(folder));
            // "Meeting" plus the ".m4a" from "20150302 101010.m4a" gives "Meeting.m4a"; the
            // date-like file name itself is dropped.
            Assert.Equal("meeting", File.ReadAllText(Path.Combine(folder, "Meeting.m4a")));
            Assert.Equal("song", File.ReadAllText(Path.Combine(folder, "Song idea.m4a")));
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void AnEmptyListCopiesNothingAndMissingFilesCountAsFailures()
        {
            RecoveryCaches caches = NewExport();
            VoiceMemoRecovery recovery = new VoiceMemoRecovery(null);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;
            // An empty list reports false and leaves the export folder uncreated.
            Assert.False(recovery.StartRecoveryPhotos(new List<VoiceMemoModel>()));
            Assert.False(Directory.Exists(caches.ViewSetExportPath));

            Assert.True(recovery.StartRecoveryPhotos(new List<VoiceMemoModel>
            {
                Memo("Kept", "1.m4a", BackupFile("kept")),
                Memo("Gone", "2.m4a", BackupFile("") + "-gone"),
                // No file in the backup: tried and counted as a failure.
                Memo("Unknown", "3.m4a", null),
            }));
            Assert.Equal(new[] { "Kept.m4a" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
            // TotalCount is a double, and all three memos are counted, including the one with a
            // null RealPath.
            Assert.Equal((3.0, 1, 2), (recovery.TotalCount, recovery.SuccessCount, recovery.FailureCount));
            // Thirds are rounded to two decimals: 1/3 gives 33.33 and 2/3 gives 66.67.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
        }
    }
}
