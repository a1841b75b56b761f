using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;
using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    public class NoteDataDAL : AbstractData
    {
        /// <summary>
        /// One table holds the notes and their attachment, media and preview rows, since the row
        /// ids that NoteDeviceRecovery gathers for a note all point into one table. ParentId is the
        /// row that a row belongs to (an attachment's note, a media or preview row's attachment);
        /// FilePath is the path of a row's file in the notes domain.
        /// </summary>
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS NoteObject (Id INTEGER PRIMARY KEY, ParentId INTEGER, Title TEXT, Content TEXT, " +
            "CreationDate REAL, ModifyDate TEXT, FileName TEXT, FilePath TEXT);";
        private const string Domain = "AppDomainGroup-group.com.apple.notes";
        private const string RelativePath = "NoteStore.sqlite";

        public NoteDataDAL(string currentBackupPath)
            : base(currentBackupPath, Domain, RelativePath, CreateTablesSql)
        {
            dbLastKeyName = mbdb.GetFileKey(Domain, RelativePath + "-wal");
        }

        public List<NoteModel> NoteItemList { get; set; } = new List<NoteModel>();
        public List<NoteModel> NoteDelItemList { get; set; } = new List<NoteModel>();
        public List<NoteModel> AddNoteItemList { get; set; } = new List<NoteModel>();
        /// <summary>
        /// Paths in the notes domain of the files that the merged rows name, for
        /// NoteDeviceRecovery to copy.
        /// </summary>
        public List<string> attachmentIdentifierList = new List<string>();
        /// <summary>
        /// Key of the database's write-ahead log, the second file of the database, whose index
        /// entry is refreshed beside the database's own from iOS 10 on.
        /// </summary>
        public string dbLastKeyName;

        /// <summary>
        /// Copies the rows with the given ids (notes and their attachment, media and preview rows)
        /// from the source database, and lists the files those rows name. Counts the notes copied,
        /// the rows with no parent.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            foreach (int rowId in rowIds)
            {
                if (CopyRowsFromSource("NoteObject", new[] { rowId }) > 0
                    && ReadSourceText("SELECT 'note' FROM NoteObject WHERE Id = @id AND ParentId IS NULL", new[] { rowId })[0] != null)
                {
                    SuccessCount++;
                }
            }
            foreach (string filePath in ReadSourceText("SELECT FilePath FROM NoteObject WHERE Id = @id", rowIds))
            {
                if (!string.IsNullOrEmpty(filePath) && !attachmentIdentifierList.Contains(filePath))
                {
                    attachmentIdentifierList.Add(filePath);
                }
            }
        }

        /// <summary>
        /// Writes each note as a new row.
        /// </summary>
        public void InsertRecovertDeletedData(List<NoteModel> list)
        {
            foreach (NoteModel note in list)
            {
                DelSuccessCount += ExecuteNonQuery(
                    "INSERT INTO NoteObject (Title, Content, CreationDate, ModifyDate) VALUES (@title, @content, @created, @modified)",
                    new SQLiteParameter("@title", note.Title), new SQLiteParameter("@content", note.Content),
                    new SQLiteParameter("@created", note.CreatDate), new SQLiteParameter("@modified", note.ModifyDateText));
            }
        }
    }
}
