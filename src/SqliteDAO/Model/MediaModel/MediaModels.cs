using System.Collections.Generic;

namespace SqliteDAO.Model.MediaModel
{
    /// <summary>
    /// A ringtone on the phone: its file name with extension, and its device path.
    /// </summary>
    public class RingtoneModel
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// A music, video or audiobook track: its title, and its device path, whose extension the
    /// exported file takes.
    /// </summary>
    public class TrackFromSqlite
    {
        public string Title { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// A playlist and its tracks, exported into a folder named after it.
    /// </summary>
    public class PlaylistFromSqlite
    {
        public string Name { get; set; }
        public List<TrackFromSqlite> TrackList { get; set; } = new List<TrackFromSqlite>();
    }

    /// <summary>
    /// A book: its name, and its device path, which is a file or a folder (zipped on export).
    /// </summary>
    public class BookDataModal
    {
        public string BooksName { get; set; }
        public string BooksPath { get; set; }
    }
}
