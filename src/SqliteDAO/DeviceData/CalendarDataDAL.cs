using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Calendar events of a backup (Calendar.sqlitedb). Reminders live in the same table, marked
    /// by is_reminder; ReminderDataDAL works on the same file with this schema.
    /// </summary>
    public class CalendarDataDAL : AbstractData
    {
        /// <summary>
        /// The dates are kept as the texts that the records carry.
        /// </summary>
        internal const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS CalendarItem (ROWID INTEGER PRIMARY KEY, is_reminder INTEGER, summary TEXT, " +
            "description TEXT, location TEXT, url TEXT, all_day INTEGER, creation_date TEXT, start_date TEXT, end_date TEXT);";

        /// <summary>
        /// Writes one event or reminder as a new row; takes the values of ItemParameters.
        /// </summary>
        internal const string InsertItemSql =
            "INSERT INTO CalendarItem (is_reminder, summary, description, location, url, all_day, creation_date, start_date, end_date) " +
            "VALUES (@reminder, @summary, @description, @location, @url, @allDay, @created, @start, @end)";

        public CalendarDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb", CreateTablesSql)
        {
        }

        public List<CalendarModel> CalendarItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> CalendarDelItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> AddCalendarItemList { get; set; } = new List<CalendarModel>();

        /// <summary>
        /// The values of a record for InsertItemSql.
        /// </summary>
        internal static SQLiteParameter[] ItemParameters(CalendarModel model)
        {
            return new SQLiteParameter[]
            {
                new SQLiteParameter("@reminder", model.IsReminder ? 1 : 0),
                new SQLiteParameter("@summary", model.Summary),
                new SQLiteParameter("@description", model.Description),
                new SQLiteParameter("@location", model.Location),
                new SQLiteParameter("@url", model.Url),
                new SQLiteParameter("@allDay", model.AllDay ? 1 : 0),
                new SQLiteParameter("@created", model.CreationDateText),
                new SQLiteParameter("@start", model.StartTimeText),
                new SQLiteParameter("@end", model.EndTimeText)
            };
        }

        /// <summary>
        /// Copies the events' rows from the source backup's database into the working copy.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            SuccessCount += CopyRowsFromSource("CalendarItem", rowIds);
        }

        /// <summary>
        /// Writes deleted events, which have no row in a database, as new rows.
        /// </summary>
        public void InsertRecovertDeletedData(List<CalendarModel> list)
        {
            foreach (CalendarModel model in list)
            {
                DelSuccessCount += ExecuteNonQuery(InsertItemSql, ItemParameters(model));
            }
        }
    }
}
