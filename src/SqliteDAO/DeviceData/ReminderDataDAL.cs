using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Reminders of a backup. They live in the calendar database, in CalendarDataDAL's table.
    /// </summary>
    public class ReminderDataDAL : AbstractData
    {
        private const string CreateTablesSql = CalendarDataDAL.CreateTablesSql;

        public ReminderDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb", CreateTablesSql)
        {
        }

        public List<CalendarModel> ReminderItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> ReminderDelItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> AddReminderItemList { get; set; } = new List<CalendarModel>();

        /// <summary>
        /// Copies the reminders' rows from the source backup's database into the working copy.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            SuccessCount += CopyRowsFromSource("CalendarItem", rowIds);
        }

        /// <summary>
        /// Writes deleted reminders, which have no row in a database, as new rows.
        /// </summary>
        public void InsertRecovertDeletedData(List<CalendarModel> list)
        {
            foreach (CalendarModel model in list)
            {
                DelSuccessCount += ExecuteNonQuery(CalendarDataDAL.InsertItemSql, CalendarDataDAL.ItemParameters(model));
            }
        }
    }
}
