/*
 * A selectable record of one call; apart from its row id, every field, the date and duration
 * included, is plain text.
 */
namespace SqliteDAO.Model
{
    public class CallHistoryModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string DateText { get; set; }
        public string CallingType { get; set; }
        public string DurationText { get; set; }
    }
}
