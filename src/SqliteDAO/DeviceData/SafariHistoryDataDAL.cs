using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class SafariHistoryDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public SafariHistoryDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Safari/History.db", CreateTablesSql)
        {
        }

        public List<SafariHistoryModel> SafariHistoryList { get; set; } = new List<SafariHistoryModel>();
        public List<SafariHistoryModel> SafariHistoryDelItemList { get; set; } = new List<SafariHistoryModel>();
        public List<SafariHistoryModel> AddSafariHistoryItem { get; set; } = new List<SafariHistoryModel>();

        public void InsertRecoverData(List<SafariHistoryModel> list)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<SafariHistoryModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
