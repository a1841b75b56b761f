/*
 * Holds one note: its title, content, dates as text, a creation time in 2001-based seconds and its
 * attachments. Each attachment gives its file name, its place in the backup, and the ids and
 * preview rows tied to it.
 */
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class NoteModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ModifyDateText { get; set; }
        public string NoteCreateTime { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01; 0 when unknown.
        /// </summary>
        public double CreatDate { get; set; }
        /// <summary>
        /// Starts empty, not null, so a note without attachments can still be looped over.
        /// </summary>
        public List<NoteAttachment> AttachmentList { get; set; } = new List<NoteAttachment>();
    }

    public class NoteAttachment
    {
        public int RowID { get; set; }
        public int MediaId { get; set; }
        public int PreviewId { get; set; }
        public List<int> PreviewRowList { get; set; } = new List<int>();
        public string FileName { get; set; }
        /// <summary>
        /// Where the attachment's file sits in the backup.
        /// </summary>
        public string BackUpFilePath { get; set; }
    }
}
