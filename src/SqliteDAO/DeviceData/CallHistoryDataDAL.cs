using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class CallHistoryDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public CallHistoryDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", CreateTablesSql)
        {
        }

        public List<CallHistoryModel> CallHistoryList { get; set; } = new List<CallHistoryModel>();
        public List<CallHistoryModel> CallHistoryDelItemList { get; set; } = new List<CallHistoryModel>();
        public List<CallHistoryModel> AddCallHistoryItems { get; set; } = new List<CallHistoryModel>();
        public string callContactDBKeyName;

        public void InsertRecoverData(List<int> rowIds)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<CallHistoryModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
