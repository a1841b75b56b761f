/*
 * Checks how calendar events and reminders are exported as text or CSV. The same four live items,
 * two of them selected and of different kinds, plus one deleted item go to a CalendarDataDAL or a
 * ReminderDataDAL. The export must write a single file holding only the selected items of its own
 * kind. A second test makes the save fail by taking the file's name during the export.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class CalendarExportTests
    {
        [Theory]
        [InlineData(false, RecoveryFormat.TEXT, "Calendar.txt")]
        [InlineData(false, RecoveryFormat.CSV, "Calendar.csv")]
        [InlineData(true, RecoveryFormat.TEXT, "Reminder.txt")]
        [InlineData(true, RecoveryFormat.CSV, "Reminder.csv")]
        public void WritesOneFileOfTheSelectedItemsOfItsKind(bool reminders, RecoveryFormat format, string fileName)
        {
            string export = ExportScratch.NewExportFolder();
            // Both kinds of list get events and reminders alike, so the test shows that the export
            // itself filters by IsReminder.
            List<CalendarModel> live = new List<CalendarModel>
            {
                new CalendarModel { IsSelected = true, Summary = "Dentist", Description = "Bring the \"blue\" card\nand forms", Location = "Main St", StartTimeText = "2020-03-01 09:00" },
                new CalendarModel { IsSelected = true, IsReminder = true, Summary = "Buy milk" },
                new CalendarModel { Summary = "Unselected event" },
                new CalendarModel { IsReminder = true, Summary = "Unselected reminder" },
            };
            // The deleted item takes the kind under test, so it is written in every case.
            CalendarModel deleted = new CalendarModel { IsSelected = true, IsDeleteData = true, IsReminder = reminders, Summary = "Deleted item" };
            CalendarRecovery recovery;
            if (reminders)
            {
                ReminderDataDAL dal = new ReminderDataDAL(null);
                dal.ReminderItemList.AddRange(live);
                dal.ReminderDelItemList.Add(deleted);
                recovery = new ReminderRecovery(dal, format);
            }
            else
            {
                CalendarDataDAL dal = new CalendarDataDAL(null);
                dal.CalendarItemList.AddRange(live);
                dal.CalendarDelItemList.Add(deleted);
                recovery = new CalendarRecovery(dal, format);
            }
            recovery.SourceBackupPath = export;
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            RecoveryDataEnum type = reminders ? RecoveryDataEnum.Reminder : RecoveryDataEnum.Calendar;
            // The folder for the kind holds exactly one file, named after the kind and the format.
            Assert.Equal(new[] { fileName }, ExportFolder.Files(type));
            string text = File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(type), fileName));
            Assert.Contains(reminders ? "Buy milk" : "Dentist", text);
            Assert.DoesNotContain(reminders ? "Dentist" : "Buy milk", text);
            Assert.DoesNotContain("Unselected", text);
            Assert.Contains("Deleted item", text);
            if (format == RecoveryFormat.CSV && !reminders)
            {
                // A description with a line break and quotes is one quoted cell.
                Assert.Contains("Dentist,\"Bring the \"\"blue\"\" card\nand forms\",Main St,", text);
            }
            // One selected live item of the kind plus the deleted one are written, so progress
            // goes 50 then 100 and both count as successes.
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Theory]
        [InlineData(RecoveryFormat.TEXT, "Calendar.txt")]
        [InlineData(RecoveryFormat.CSV, "Calendar.csv")]
        public void AFailedSaveReturnsFalseAndCountsEveryEntryAsFailed(RecoveryFormat format, string fileName)
        {
            ExportScratch.NewExportFolder();
            CalendarDataDAL dal = new CalendarDataDAL(null);
            dal.CalendarItemList.Add(new CalendarModel { IsSelected = true, Summary = "Dentist" });
            CalendarRecovery recovery = new CalendarRecovery(dal, format) { SourceBackupPath = "backup" };
            // Another file takes the export's name while the entries are gathered, so the save fails.
            recovery.RecoveryProgressEvent += p => File.WriteAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Calendar, fileName), "other");

            // When the save fails, the one selected event counts as failed, giving 0 successes and
            // 1 failure.
            Assert.False(recovery.StartRecoveryData());
            Assert.Equal((0, 1), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
