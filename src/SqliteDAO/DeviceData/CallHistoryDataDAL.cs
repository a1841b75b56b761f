using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;
using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    public class CallHistoryDataDAL : AbstractData
    {
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS CallRecord (Id INTEGER PRIMARY KEY, Name TEXT, Address TEXT, Date TEXT, " +
            "CallingType TEXT, Duration TEXT);";

        public CallHistoryDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/CallHistoryDB/CallHistory.storedata", CreateTablesSql)
        {
            callContactDBKeyName = mbdb.GetFileKey("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
        }

        public List<CallHistoryModel> CallHistoryList { get; set; } = new List<CallHistoryModel>();
        public List<CallHistoryModel> CallHistoryDelItemList { get; set; } = new List<CallHistoryModel>();
        public List<CallHistoryModel> AddCallHistoryItems { get; set; } = new List<CallHistoryModel>();
        /// <summary>
        /// Key of the contacts database that the calls' names come from; its index entry is
        /// refreshed beside the call database's.
        /// </summary>
        public string callContactDBKeyName;

        /// <summary>
        /// Copies the calls with the given row ids from the source database.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            SuccessCount += CopyRowsFromSource("CallRecord", rowIds);
        }

        /// <summary>
        /// Writes each call as a new row.
        /// </summary>
        public void InsertRecovertDeletedData(List<CallHistoryModel> list)
        {
            foreach (CallHistoryModel call in list)
            {
                DelSuccessCount += ExecuteNonQuery(
                    "INSERT INTO CallRecord (Name, Address, Date, CallingType, Duration) VALUES (@name, @address, @date, @type, @duration)",
                    new SQLiteParameter("@name", call.Name), new SQLiteParameter("@address", call.Address),
                    new SQLiteParameter("@date", call.DateText), new SQLiteParameter("@type", call.CallingType),
                    new SQLiteParameter("@duration", call.DurationText));
            }
        }
    }
}
