/*
 * A selectable browsing-history record: a row id, a page title and a URL.
 */
namespace SqliteDAO.Model
{
    public class SafariHistoryModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string Title { get; set; }
        public string RedirectDistinationUrl { get; set; }
    }
}
