using System.Collections.Generic;

namespace SqliteDAO.Model.AppDataModel
{
    public class ChatSessionModel
    {
        public string ChatName { get; set; }
        public string ContactNames { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01, as the chat database keeps it.
        /// </summary>
        public decimal LastMessageDate { get; set; }
        public ChatSessionType SessionType { get; set; }
        public List<WAMessageModel> MsgModelList { get; set; } = new List<WAMessageModel>();
    }

    public enum ChatSessionType
    {
        NormalSession,
        GroupSession,
    }

    public class WAMessageModel
    {
        /// <summary>
        /// Seconds since 2001-01-01, as the chat database keeps it.
        /// </summary>
        public decimal MsgDate { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01, as the chat database keeps it.
        /// </summary>
        public double MsgSentDate { get; set; }
        public int IsFromMe { get; set; }
        public string MsgText { get; set; }
        public string PushName { get; set; }
        public MessageTypeEnum MessageType { get; set; }
        public WAmessageAttachModel MsgAttachment { get; set; }

        public WAmessageAttachModel GetMsgAttachmentItem()
        {
            return MsgAttachment;
        }
    }

    /// <summary>
    /// 0 is a plain text message; the others carry an attachment.
    /// </summary>
    public enum MessageTypeEnum
    {
        Text,
        Pic,
        Movies,
        Recording,
        Contact,
        Position,
        Others,
    }

    public class WAmessageAttachModel
    {
        public string AttachTitle { get; set; }
        /// <summary>
        /// The picture that the chat page shows for the attachment (e.g. its thumbnail), a file
        /// on this machine.
        /// </summary>
        public string RealPath { get; set; }
        /// <summary>
        /// Where the attachment's file sits in the backup.
        /// </summary>
        public string RealAttachLocalPath { get; set; }
        public string AttachRemark { get; set; }
        public string AttachVcardName { get; set; }
        public string AttachVcardString { get; set; }
    }
}
