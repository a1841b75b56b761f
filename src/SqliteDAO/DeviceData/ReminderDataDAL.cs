using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class ReminderDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public ReminderDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb", CreateTablesSql)
        {
        }

        public List<CalendarModel> ReminderItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> ReminderDelItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> AddReminderItemList { get; set; } = new List<CalendarModel>();

        public void InsertRecoverData(List<int> rowIds)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<CalendarModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
