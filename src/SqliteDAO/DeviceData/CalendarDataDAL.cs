using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class CalendarDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public CalendarDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Calendar/Calendar.sqlitedb", CreateTablesSql)
        {
        }

        public List<CalendarModel> CalendarItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> CalendarDelItemList { get; set; } = new List<CalendarModel>();
        public List<CalendarModel> AddCalendarItemList { get; set; } = new List<CalendarModel>();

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
