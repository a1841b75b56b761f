using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    /// <summary>
    /// One conversation and its messages.
    /// </summary>
    public class SMSChatModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string ContactName { get; set; }
        public string ChatIdentifier { get; set; }
        public string HandleService { get; set; }
        /// <summary>
        /// The time of the conversation's last message.
        /// </summary>
        public DateTime LastMsgDate { get; set; }
        public List<MessageModel> MsgModelList { get; set; } = new List<MessageModel>();
    }

    public class MessageModel : DataBaseModel
    {
        public int RowId { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01.
        /// </summary>
        public double MsgDate { get; set; }
        public string MsgDateText { get; set; }
        public string MsgText { get; set; }
        public int IsRead { get; set; }
        public int IsSent { get; set; }
        public bool IsAttachments { get; set; }
        public string PhoneNumber { get; set; }
        public List<AttachmentModel> AttachmentList { get; set; } = new List<AttachmentModel>();
    }

    public class AttachmentModel
    {
        public List<AttachDetailModel> AttachDetailList { get; set; } = new List<AttachDetailModel>();
    }

    public class AttachDetailModel
    {
        public string FileName { get; set; }
        /// <summary>
        /// Where the attachment's file sits in the backup.
        /// </summary>
        public string BackUpFilePath { get; set; }
    }
}
