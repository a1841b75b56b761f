using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    public class LineChatModel
    {
        public string ZNAME { get; set; }
        /// <summary>
        /// The chat's last message.
        /// </summary>
        public string ZLastMessage { get; set; } = "";
        public List<LineMessageModel> MsgModelList { get; set; } = new List<LineMessageModel>();
    }

    public class LineMessageModel
    {
        public string ZID { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01, which the chat page reads it as (the text export also takes
        /// seconds or milliseconds since 1970).
        /// </summary>
        public long ZTimeStamp { get; set; }
        public int ZSender { get; set; }
        public int ZSendStatus { get; set; }
        public int ZContentType { get; set; }
        public string MsgText { get; set; }
        public LineAttachModel MsgAttachment { get; set; }
    }

    public class LineAttachModel
    {
        public string AttachTitle { get; set; }
        /// <summary>
        /// Where the attachment's file sits in the backup.
        /// </summary>
        public string AttachLocalPath { get; set; }
    }
}
