/*
 * Checks that call history exported as HTML or text writes one file per contact name, gathering
 * both listed and deleted calls of that name, skipping unselected calls, and reporting progress
 * and success counts. ExportScratch gives each run a fresh export folder, and ExportFolder then
 * reads back what landed in the run's call history folder.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class CallHistoryExportTests
    {
        private static CallHistoryModel Call(string name, string number, bool selected)
        {
            return new CallHistoryModel { IsSelected = selected, Name = name, Address = number, CallingType = "Incoming", DateText = "2020-01-01 10:00", DurationText = "00:01:00" };
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, ".html")]
        [InlineData(RecoveryFormat.TEXT, ".txt")]
        public void WritesAFilePerName(RecoveryFormat format, string extension)
        {
            string export = ExportScratch.NewExportFolder();
            CallHistoryDataDAL dal = new CallHistoryDataDAL(null);
            dal.CallHistoryList.Add(Call("Alice", "+1 555 0100", true));
            dal.CallHistoryList.Add(Call("Bob", "+1 555 0200", true));
            // Carol is not selected, so no Carol file is written and her call adds no progress
            // step.
            dal.CallHistoryList.Add(Call("Carol", "+1 555 0300", false));
            dal.CallHistoryDelItemList.Add(Call("Alice", "Alice <alice@example.com>", true));
            // A name too long for the file system: its file is not saved and its call counts as a failure.
            dal.CallHistoryDelItemList.Add(Call(new string('x', 300), "+1 555 0400", true));
            CallHistoryRecovery recovery = new CallHistoryRecovery(dal, format) { SourceBackupPath = export };
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Alice" + extension, "Bob" + extension }, ExportFolder.Files(RecoveryDataEnum.CallHistory));
            string alice = File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.CallHistory), "Alice" + extension));
            Assert.Contains("+1 555 0100", alice);
            // The deleted Alice call lands in Alice's file; HTML output escapes its angle brackets
            // while text output keeps them as they are.
            Assert.Contains(format == RecoveryFormat.HTML ? "<td width=\"175\">Alice &lt;alice@example.com&gt;</td>" : "Alice <alice@example.com>", alice);
            Assert.DoesNotContain("+1 555 0200", alice);
            // Four selected calls give four equal steps, 100 / 4 = 25 per call, and the failed
            // call still takes its step.
            Assert.Equal(new[] { 25.0, 50.0, 75.0, 100.0 }, progress);
            Assert.Equal((3, 1), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
