using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class SMSDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public SMSDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/SMS/sms.db", CreateTablesSql)
        {
        }

        public List<SMSChatModel> SMSItemList { get; set; } = new List<SMSChatModel>();
        public List<SMSChatModel> AddSMSItemList { get; set; } = new List<SMSChatModel>();
        public List<string> attachmentFiles = new List<string>();
        public string smsContactDBKeyName;

        public void InsertRecoverData(List<SMSChatModel> list)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<SMSChatModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
