using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Safari bookmarks of a backup (Bookmarks.db): one row per bookmark or folder.
    /// </summary>
    public class BookmarkDataDAL : AbstractData
    {
        /// <summary>
        /// type is 1 for a folder and 0 for a bookmark.
        /// </summary>
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS bookmarks (id INTEGER PRIMARY KEY, type INTEGER, title TEXT, url TEXT);";

        public BookmarkDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Safari/Bookmarks.db", CreateTablesSql)
        {
        }

        public List<BookmarkModel> BookmarkList { get; set; } = new List<BookmarkModel>();
        public List<BookmarkModel> BookmarkDelItemList { get; set; } = new List<BookmarkModel>();
        public List<BookmarkModel> AddBookmarkItemList { get; set; } = new List<BookmarkModel>();

        /// <summary>
        /// Copies the bookmarks' rows from the source backup's database into the working copy.
        /// </summary>
        public void InsertRecoverData(List<BookmarkModel> list)
        {
            SuccessCount += CopyRowsFromSource("bookmarks", list.Select(n => n.RowId));
        }

        /// <summary>
        /// Writes deleted bookmarks, which have no row in a database, as new rows.
        /// </summary>
        public void InsertRecovertDeletedData(List<BookmarkModel> list)
        {
            foreach (BookmarkModel model in list)
            {
                DelSuccessCount += ExecuteNonQuery("INSERT INTO bookmarks (type, title, url) VALUES (@type, @title, @url)",
                    new SQLiteParameter("@type", model.IsFolder ? 1 : 0),
                    new SQLiteParameter("@title", model.Title),
                    new SQLiteParameter("@url", model.Url));
            }
        }
    }
}
