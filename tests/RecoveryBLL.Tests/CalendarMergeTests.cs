/*
 * Checks the device merges of calendar events and reminders, which both live in CalendarItem rows
 * told apart by is_reminder. Items seeds rows 4 and 5 as events and row 6 as a reminder. Deleted
 * builds a selected deleted item with every field set. Rows reads back every column of every row,
 * joined by bars. The tests check which rows a CTDevice merge copies from the source, and which
 * ROWID a deleted item gets in the current backup, under both layouts.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// Calendar events and reminders, which share the calendar database.
    /// </summary>
    public class CalendarMergeTests
    {
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/Calendar/Calendar.sqlitedb";
        private const string Items = "INSERT INTO CalendarItem VALUES (4, 0, 'dentist', 'check', 'town', 'http://d', 0, 'c', 's', 'e'), " +
            "(5, 0, 'party', '', '', '', 1, 'c', 's', 'e'), (6, 1, 'call mum', '', '', '', 0, 'c', 's', 'e');";
        private const string Rows = "SELECT ROWID || '|' || is_reminder || '|' || summary || '|' || description || '|' || location || '|' || url || '|' || " +
            "all_day || '|' || creation_date || '|' || start_date || '|' || end_date FROM CalendarItem ORDER BY ROWID";

        /// <summary>
        /// The dates are kept as text, and AllDay true is stored as 1, as the expected rows show.
        /// </summary>
        private static CalendarModel Deleted(bool reminder)
        {
            return new CalendarModel { IsSelected = true, IsDeleteData = true, IsReminder = reminder, Summary = "lost", Description = "d", Location = "l",
                Url = "u", AllDay = true, CreationDateText = "2020-01-01", StartTimeText = "2020-01-02", EndTimeText = "2020-01-03" };
        }

        [Fact]
        public void CalendarMergeCopiesSelectedEventsAndWritesDeletedOnes()
        {
            SetVersions(10, 10);
            string source = BackupWithDb(true, b => new CalendarDataDAL(b), Domain, DbPath, Items);
            string current = BackupWithDb(true, b => new CalendarDataDAL(b), Domain, DbPath, "");
            CalendarDataDAL dal = new CalendarDataDAL(current);
            // Row 4 is selected and copied unchanged, while row 5 is unselected and stays behind.
            dal.AddCalendarItemList.Add(new CalendarModel { RowID = 4, IsSelected = true });
            dal.AddCalendarItemList.Add(new CalendarModel { RowID = 5 });
            dal.AddCalendarItemList.Add(Deleted(false));
            CalendarRecovery recovery = new CalendarRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // The deleted event takes ROWID 5, the next after 4, with every field written as
            // given.
            Assert.Equal(new[] { "4|0|dentist|check|town|http://d|0|c|s|e", "5|0|lost|d|l|u|1|2020-01-01|2020-01-02|2020-01-03" }, Column(db, Rows));
            // The source backup's index still describes its own, unchanged database.
            AssertIndexed(source, true, Domain, dal.dbKeyName);
        }

        [Fact]
        public void DeletedEventsAreWrittenIntoTheCurrentBackup()
        {
            SetVersions(9, 9);
            // The current backup already holds the three seeded rows, 4 to 6.
            string current = BackupWithDb(false, b => new CalendarDataDAL(b), Domain, DbPath, Items);
            CalendarDataDAL dal = new CalendarDataDAL(current);
            dal.CalendarDelItemList.Add(Deleted(false));
            CalendarRecovery recovery = new CalendarRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // With rows 4 to 6 present, the deleted event lands as ROWID 7, the last row.
            Assert.Equal("7|0|lost|d|l|u|1|2020-01-01|2020-01-02|2020-01-03", Column(db, Rows).Last());
        }

        [Fact]
        public void ReminderMergeCopiesSelectedRemindersAndWritesDeletedOnes()
        {
            SetVersions(9, 9);
            string source = BackupWithDb(false, b => new ReminderDataDAL(b), Domain, DbPath, Items);
            string current = BackupWithDb(false, b => new ReminderDataDAL(b), Domain, DbPath, "");
            ReminderDataDAL dal = new ReminderDataDAL(current);
            // The reminder row 6 keeps its ROWID, and the deleted reminder follows as 7.
            dal.AddReminderItemList.Add(new CalendarModel { RowID = 6, IsSelected = true, IsReminder = true });
            dal.AddReminderItemList.Add(Deleted(true));
            ReminderRecovery recovery = new ReminderRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // Only ROWID, kind and summary are compared for reminders.
            Assert.Equal(new[] { "6|1|call mum", "7|1|lost" }, Column(db, "SELECT ROWID || '|' || is_reminder || '|' || summary FROM CalendarItem ORDER BY ROWID"));
        }

        [Fact]
        public void DeletedRemindersAreWrittenIntoTheCurrentBackup()
        {
            SetVersions(10, 10);
            string current = BackupWithDb(true, b => new ReminderDataDAL(b), Domain, DbPath, "");
            ReminderDataDAL dal = new ReminderDataDAL(current);
            dal.ReminderDelItemList.Add(Deleted(true));
            ReminderRecovery recovery = new ReminderRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // In an empty table the deleted reminder becomes the first row, ROWID 1, with
            // is_reminder set to 1.
            Assert.Equal(new[] { "1|1|lost" }, Column(db, "SELECT ROWID || '|' || is_reminder || '|' || summary FROM CalendarItem"));
        }
    }
}
