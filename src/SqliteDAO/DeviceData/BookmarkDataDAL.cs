using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class BookmarkDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public BookmarkDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Safari/Bookmarks.db", CreateTablesSql)
        {
        }

        public List<BookmarkModel> BookmarkList { get; set; } = new List<BookmarkModel>();
        public List<BookmarkModel> BookmarkDelItemList { get; set; } = new List<BookmarkModel>();
        public List<BookmarkModel> AddBookmarkItemList { get; set; } = new List<BookmarkModel>();

        public void InsertRecoverData(List<BookmarkModel> list)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<BookmarkModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
