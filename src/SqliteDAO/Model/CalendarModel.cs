namespace SqliteDAO.Model
{
    /// <summary>
    /// A calendar event, or a reminder when IsReminder is set; both live in the calendar database.
    /// </summary>
    public class CalendarModel : DataBaseModel
    {
        public int RowID { get; set; }
        public bool IsReminder { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Url { get; set; }
        public bool AllDay { get; set; }
        public string CreationDateText { get; set; }
        public string StartTimeText { get; set; }
        public string EndTimeText { get; set; }
    }
}
