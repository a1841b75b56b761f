using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Safari browser history of a backup (History.db): one row per visited page.
    /// </summary>
    public class SafariHistoryDataDAL : AbstractData
    {
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS history_items (id INTEGER PRIMARY KEY, url TEXT, title TEXT);";

        public SafariHistoryDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Safari/History.db", CreateTablesSql)
        {
        }

        public List<SafariHistoryModel> SafariHistoryList { get; set; } = new List<SafariHistoryModel>();
        public List<SafariHistoryModel> SafariHistoryDelItemList { get; set; } = new List<SafariHistoryModel>();
        public List<SafariHistoryModel> AddSafariHistoryItem { get; set; } = new List<SafariHistoryModel>();

        /// <summary>
        /// Copies the entries' rows from the source backup's database into the working copy.
        /// </summary>
        public void InsertRecoverData(List<SafariHistoryModel> list)
        {
            SuccessCount += CopyRowsFromSource("history_items", list.Select(n => n.RowId));
        }

        /// <summary>
        /// Writes deleted entries, which have no row in a database, as new rows.
        /// </summary>
        public void InsertRecovertDeletedData(List<SafariHistoryModel> list)
        {
            foreach (SafariHistoryModel model in list)
            {
                DelSuccessCount += ExecuteNonQuery("INSERT INTO history_items (url, title) VALUES (@url, @title)",
                    new SQLiteParameter("@url", model.RedirectDistinationUrl),
                    new SQLiteParameter("@title", model.Title));
            }
        }
    }
}
