namespace SqliteDAO.Model
{
    /// <summary>
    /// Base of the records that the caller shows and selects; the exporters read them through it.
    /// </summary>
    public class DataBaseModel
    {
        public bool IsSelected { get; set; }
        /// <summary>
        /// The record was recovered from deleted data and has no row of its own in a database.
        /// </summary>
        public bool IsDeleteData { get; set; }
    }
}
