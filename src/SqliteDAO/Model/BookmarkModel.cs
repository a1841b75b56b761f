/*
 * Holds one bookmark entry, or a folder when IsFolder is set.
 */
namespace SqliteDAO.Model
{
    public class BookmarkModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsFolder { get; set; }
    }
}
