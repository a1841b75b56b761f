using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SqliteDAO.Model;
using ToolsBag.BackupTools;

namespace SqliteDAO.DeviceData
{
    /// <summary>
    /// Messages of a backup (sms.db): conversations (chat), the addresses they are with (handle),
    /// messages and their attachments, tied together by join tables.
    /// </summary>
    public class SMSDataDAL : AbstractData
    {
        /// <summary>
        /// date is in seconds since 2001-01-01; attachment.filename is the file's path in
        /// MediaDomain, written "~/Library/SMS/Attachments/...".
        /// </summary>
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS handle (ROWID INTEGER PRIMARY KEY, id TEXT, service TEXT);" +
            "CREATE TABLE IF NOT EXISTS chat (ROWID INTEGER PRIMARY KEY, chat_identifier TEXT, service_name TEXT, display_name TEXT);" +
            "CREATE TABLE IF NOT EXISTS message (ROWID INTEGER PRIMARY KEY, text TEXT, handle_id INTEGER, date REAL, " +
            "is_read INTEGER, is_from_me INTEGER, cache_has_attachments INTEGER);" +
            "CREATE TABLE IF NOT EXISTS attachment (ROWID INTEGER PRIMARY KEY, filename TEXT, transfer_name TEXT);" +
            "CREATE TABLE IF NOT EXISTS chat_handle_join (chat_id INTEGER, handle_id INTEGER, UNIQUE (chat_id, handle_id));" +
            "CREATE TABLE IF NOT EXISTS chat_message_join (chat_id INTEGER, message_id INTEGER, UNIQUE (chat_id, message_id));" +
            "CREATE TABLE IF NOT EXISTS message_attachment_join (message_id INTEGER, attachment_id INTEGER, UNIQUE (message_id, attachment_id));";

        public SMSDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/SMS/sms.db", CreateTablesSql)
        {
            smsContactDBKeyName = mbdb.GetFileKey("HomeDomain", "Library/AddressBook/AddressBook.sqlitedb");
        }

        public List<SMSChatModel> SMSItemList { get; set; } = new List<SMSChatModel>();
        public List<SMSChatModel> AddSMSItemList { get; set; } = new List<SMSChatModel>();
        /// <summary>
        /// The inserted messages' attachments, as their paths in MediaDomain
        /// ("~/Library/SMS/Attachments/..."), for MessageDeviceRecovery to copy.
        /// </summary>
        public List<string> attachmentFiles = new List<string>();
        /// <summary>
        /// Key of the contacts database, whose index entry MessageDeviceRecovery refreshes beside
        /// the message database's.
        /// </summary>
        public string smsContactDBKeyName;

        /// <summary>
        /// Copies the conversations' selected messages, with their conversation, handle and
        /// attachments, from the source backup's database into the working copy; their selected
        /// deleted messages are written as new rows. Every row is copied by its source id before
        /// any new row is written, so that no new row takes an id that a later copy needs.
        /// </summary>
        public void InsertRecoverData(List<SMSChatModel> list)
        {
            Dictionary<SMSChatModel, List<int[]>> copied = new Dictionary<SMSChatModel, List<int[]>>();
            foreach (SMSChatModel chat in list)
            {
                if (!chat.IsDeleteData)
                {
                    WriteChat(chat);
                }
                copied[chat] = CopyMessages(chat.MsgModelList.FindAll(m => m.IsSelected && !m.IsDeleteData));
            }
            foreach (SMSChatModel chat in list)
            {
                long chatId = WriteChat(chat);
                JoinMessages(chatId, copied[chat]);
                WriteDeletedMessages(chatId, chat);
            }
        }

        /// <summary>
        /// Writes the conversations' selected deleted messages, which have no row in a database,
        /// as new rows, with their conversation, handle and attachments.
        /// </summary>
        public void InsertRecovertDeletedData(List<SMSChatModel> list)
        {
            foreach (SMSChatModel chat in list)
            {
                WriteDeletedMessages(WriteChat(chat), chat);
            }
        }

        /// <summary>
        /// The conversation's row id in the working copy: a live conversation's row is copied from
        /// the source; a deleted one is found by its identifier or written as a new row.
        /// </summary>
        private long WriteChat(SMSChatModel chat)
        {
            if (!chat.IsDeleteData)
            {
                CopyRowsFromSource("chat", new[] { chat.RowId });
                return chat.RowId;
            }
            return InsertOnce("INSERT INTO chat (chat_identifier, service_name, display_name) SELECT @identifier, @service, @name " +
                "WHERE NOT EXISTS (SELECT 1 FROM chat WHERE chat_identifier = @identifier); " +
                "SELECT ROWID FROM chat WHERE chat_identifier = @identifier",
                new SQLiteParameter("@identifier", chat.ChatIdentifier),
                new SQLiteParameter("@service", chat.HandleService),
                new SQLiteParameter("@name", chat.ContactName));
        }

        /// <summary>
        /// Copies live messages by row id, with the handles and attachments that the source
        /// database ties to them. Returns each message's id, handle id and attachment id (0 for
        /// none) as the source joins them; nothing when the source backup has no such database.
        /// </summary>
        private List<int[]> CopyMessages(List<MessageModel> messages)
        {
            List<int[]> rows = new List<int[]>();
            if (messages.Count == 0 || !File.Exists(sourceDbPath))
            {
                return rows;
            }
            using (SQLiteConnection con = OpenDatabase(sourceDbPath))
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT m.handle_id, a.ROWID, a.filename FROM message m " +
                "LEFT JOIN message_attachment_join j ON j.message_id = m.ROWID LEFT JOIN attachment a ON a.ROWID = j.attachment_id " +
                "WHERE m.ROWID = @id", con))
            {
                SQLiteParameter id = cmd.Parameters.Add("@id", System.Data.DbType.Int32);
                foreach (MessageModel message in messages)
                {
                    id.Value = message.RowId;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rows.Add(new[] { message.RowId, reader.IsDBNull(0) ? 0 : reader.GetInt32(0), reader.IsDBNull(1) ? 0 : reader.GetInt32(1) });
                            if (!reader.IsDBNull(1))
                            {
                                AddAttachmentFile(reader.IsDBNull(2) ? null : reader.GetString(2));
                            }
                        }
                    }
                }
            }
            SuccessCount += CopyRowsFromSource("message", messages.Select(m => m.RowId));
            CopyRowsFromSource("handle", rows.Select(r => r[1]).Distinct());
            CopyRowsFromSource("attachment", rows.Where(r => r[2] != 0).Select(r => r[2]));
            return rows;
        }

        /// <summary>
        /// Joins the copied messages, their handles and their attachments to the conversation.
        /// </summary>
        private void JoinMessages(long chatId, List<int[]> rows)
        {
            foreach (int messageId in rows.Select(r => r[0]).Distinct())
            {
                ExecuteNonQuery("INSERT OR IGNORE INTO chat_message_join (chat_id, message_id) VALUES (@chat, @message)",
                    new SQLiteParameter("@chat", chatId), new SQLiteParameter("@message", messageId));
            }
            foreach (int handleId in rows.Select(r => r[1]).Distinct().Where(h => h != 0))
            {
                ExecuteNonQuery("INSERT OR IGNORE INTO chat_handle_join (chat_id, handle_id) VALUES (@chat, @handle)",
                    new SQLiteParameter("@chat", chatId), new SQLiteParameter("@handle", handleId));
            }
            foreach (int[] row in rows.Where(r => r[2] != 0))
            {
                ExecuteNonQuery("INSERT OR IGNORE INTO message_attachment_join (message_id, attachment_id) VALUES (@message, @attachment)",
                    new SQLiteParameter("@message", row[0]), new SQLiteParameter("@attachment", row[2]));
            }
        }

        /// <summary>
        /// Writes the conversation's selected deleted messages as new rows joined to it, with a
        /// handle for the address each is with and a row for each attachment.
        /// </summary>
        private void WriteDeletedMessages(long chatId, SMSChatModel chat)
        {
            foreach (MessageModel message in chat.MsgModelList.FindAll(m => m.IsSelected && m.IsDeleteData))
            {
                long handleId = 0;
                if (!string.IsNullOrEmpty(message.PhoneNumber))
                {
                    handleId = InsertOnce("INSERT INTO handle (id, service) SELECT @address, @service " +
                        "WHERE NOT EXISTS (SELECT 1 FROM handle WHERE id = @address); SELECT ROWID FROM handle WHERE id = @address",
                        new SQLiteParameter("@address", message.PhoneNumber), new SQLiteParameter("@service", chat.HandleService));
                    ExecuteNonQuery("INSERT OR IGNORE INTO chat_handle_join (chat_id, handle_id) VALUES (@chat, @handle)",
                        new SQLiteParameter("@chat", chatId), new SQLiteParameter("@handle", handleId));
                }
                long messageId = InsertOnce("INSERT INTO message (text, handle_id, date, is_read, is_from_me, cache_has_attachments) " +
                    "VALUES (@text, @handle, @date, @read, @sent, @attachments); SELECT last_insert_rowid()",
                    new SQLiteParameter("@text", message.MsgText), new SQLiteParameter("@handle", handleId),
                    new SQLiteParameter("@date", message.MsgDate), new SQLiteParameter("@read", message.IsRead),
                    new SQLiteParameter("@sent", message.IsSent), new SQLiteParameter("@attachments", message.IsAttachments ? 1 : 0));
                ExecuteNonQuery("INSERT INTO chat_message_join (chat_id, message_id) VALUES (@chat, @message)",
                    new SQLiteParameter("@chat", chatId), new SQLiteParameter("@message", messageId));
                DelSuccessCount++;
                foreach (AttachDetailModel detail in message.AttachmentList.SelectMany(a => a.AttachDetailList))
                {
                    string fileName = FindAttachmentPath(detail.BackUpFilePath);
                    AddAttachmentFile(fileName);
                    ExecuteNonQuery("INSERT INTO attachment (filename, transfer_name) VALUES (@file, @name); " +
                        "INSERT INTO message_attachment_join (message_id, attachment_id) VALUES (@message, last_insert_rowid())",
                        new SQLiteParameter("@file", fileName), new SQLiteParameter("@name", detail.FileName),
                        new SQLiteParameter("@message", messageId));
                }
            }
        }

        /// <summary>
        /// The path ("~/Library/SMS/...") of an attachment's file in the source backup, found in
        /// that backup's MediaDomain index by the key that the file is stored under; null when the
        /// index lacks it.
        /// </summary>
        private string FindAttachmentPath(string backupFilePath)
        {
            if (string.IsNullOrEmpty(backupFilePath))
            {
                return null;
            }
            bool overTen = _sourceVersion.Major >= 10;
            string sourceBackupPath = Path.GetDirectoryName(sourceDbPath);
            if (overTen)
            {
                sourceBackupPath = Path.GetDirectoryName(sourceBackupPath);
            }
            List<MBFileRecord> records = overTen ? CreateManifestMBDBObject(sourceBackupPath, "MediaDomain") : mbdb.ReadMBDB(sourceBackupPath);
            MBFileRecord record = records?.Find(r => r.Domain == "MediaDomain" && r.key == Path.GetFileName(backupFilePath));
            return record == null ? null : "~/" + record.Path;
        }

        /// <summary>
        /// Adds an attachment's path to attachmentFiles once.
        /// </summary>
        private void AddAttachmentFile(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && !attachmentFiles.Contains(fileName))
            {
                attachmentFiles.Add(fileName);
            }
        }

        /// <summary>
        /// Runs statements on the working copy that write a row where needed and end by selecting
        /// a row id; returns that id.
        /// </summary>
        private long InsertOnce(string sql, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection con = OpenDatabase(dbPath))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                cmd.Parameters.AddRange(parameters);
                return Convert.ToInt64(cmd.ExecuteScalar());
            }
        }
    }
}
