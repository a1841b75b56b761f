using System.Collections.Generic;

namespace SqliteDAO.Model.MediaModel
{
    public class RingtoneModel
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
    }

    public class TrackFromSqlite
    {
        public string Title { get; set; }
        public string FilePath { get; set; }
    }

    public class PlaylistFromSqlite
    {
        public string Name { get; set; }
        public List<TrackFromSqlite> TrackList { get; set; } = new List<TrackFromSqlite>();
    }

    public class BookDataModal
    {
        public string BooksName { get; set; }
        public string BooksPath { get; set; }
    }
}
