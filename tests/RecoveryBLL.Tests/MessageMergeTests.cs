/*
 * Checks how SMSRecovery in the CTDevice and DDTDevice formats writes selected messages into the
 * sms.db of a target backup instead of exporting files. BackupWithChat builds a backup whose
 * database holds two conversations and three messages. DeletedMessage builds a recovered message
 * that carries its own text, address and one attachment. SetVersions runs first in each test,
 * setting the backup and device iOS versions to match the layout each backup is built with. Each
 * test then reads the target database with Column and checks stored files against the backup index
 * with AssertIndexed.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class MessageMergeTests
    {
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/SMS/sms.db";
        private const string Attach1 = "Library/SMS/Attachments/ab/01/IMG_1.jpg";
        private const string Attach2 = "Library/SMS/Attachments/cd/02/IMG_2.jpg";
        /// <summary>
        /// Lists each message as chat identifier, text and sender handle, sorted by text, so one
        /// query shows which conversation and address every copied message landed in; the LEFT JOIN
        /// keeps messages without a handle.
        /// </summary>
        private const string Messages = "SELECT c.chat_identifier || '|' || m.text || '|' || h.id FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID " +
            "JOIN chat c ON c.ROWID = j.chat_id LEFT JOIN handle h ON h.ROWID = m.handle_id ORDER BY m.text";

        /// <summary>
        /// A backup with a conversation with +100, "live one" with an attachment and "not
        /// selected", and a later one with +300, whose "later one" has an attachment too.
        /// </summary>
        private static string BackupWithChat(bool overTen)
        {
            // The INSERTs give no column names, so values follow the column order of the schema
            // SMSDataDAL creates; messages 1 and 3 belong to chat +100 and message 2 to chat +300.
            return BackupWithDb(overTen, b => new SMSDataDAL(b), Domain, DbPath,
                "INSERT INTO handle VALUES (1, '+100', 'SMS'), (2, '+300', 'SMS'); INSERT INTO chat VALUES (1, '+100', 'SMS', ''), (2, '+300', 'SMS', ''); " +
                "INSERT INTO message VALUES (1, 'live one', 1, 100, 1, 0, 1), (2, 'later one', 2, 150, 1, 0, 1), (3, 'not selected', 1, 200, 1, 0, 0); " +
                "INSERT INTO attachment VALUES (1, '~/" + Attach1 + "', 'IMG_1.jpg'), (2, '~/" + Attach2 + "', 'IMG_2.jpg'); INSERT INTO message_attachment_join VALUES (1, 1), (2, 2); " +
                "INSERT INTO chat_message_join VALUES (1, 1), (2, 2), (1, 3); INSERT INTO chat_handle_join VALUES (1, 1), (2, 2);");
        }

        /// <summary>
        /// A selected deleted message with an attachment whose file is at backupFilePath.
        /// </summary>
        private static MessageModel DeletedMessage(string text, string address, string fileName, string backupFilePath)
        {
            // No RowId is set, so the message has no source row and everything written for it
            // comes from the model.
            MessageModel message = new MessageModel { IsSelected = true, IsDeleteData = true, MsgText = text, PhoneNumber = address, IsAttachments = true };
            message.AttachmentList.Add(new AttachmentModel());
            message.AttachmentList[0].AttachDetailList.Add(new AttachDetailModel { FileName = fileName, BackUpFilePath = backupFilePath });
            return message;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(false, true)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void MergeCopiesSelectedMessagesWithHandlesAndAttachments(bool sourceOverTen, bool currentOverTen)
        {
            // The four cases cross the mbdb-indexed and Manifest-indexed layouts, so messages move
            // between them in both directions as well as within each.
            SetVersions(sourceOverTen ? 10 : 9, currentOverTen ? 10 : 9);
            string source = BackupWithChat(sourceOverTen);
            // The attachment files are added to the source under MediaDomain at the paths the
            // attachment rows name, and AddFile returns each file's key.
            string key1 = TestBackup.AddFile(source, sourceOverTen, "MediaDomain", Attach1, FileWith("one"));
            string key2 = TestBackup.AddFile(source, sourceOverTen, "MediaDomain", Attach2, FileWith("two"));
            // The target starts with an empty database of the same schema.
            string current = BackupWithDb(currentOverTen, b => new SMSDataDAL(b), Domain, DbPath, "");
            SMSDataDAL dal = new SMSDataDAL(current);
            // The deleted message, with a new address and an attachment, is written after the later
            // conversation's rows are copied, so its new rows don't take their ids.
            SMSChatModel chat = new SMSChatModel { RowId = 1, IsSelected = true, ChatIdentifier = "+100", HandleService = "SMS" };
            // Only messages with IsSelected are copied, so message 3 stays behind.
            chat.MsgModelList.Add(new MessageModel { RowId = 1, IsSelected = true });
            chat.MsgModelList.Add(new MessageModel { RowId = 3 });
            // The deleted message names a new address, +500, and points at the source copy of
            // IMG_1.jpg.
            chat.MsgModelList.Add(DeletedMessage("deleted one", "+500", "IMG_1.jpg", AbstractData.GetBackupFilePath(source, key1, sourceOverTen)));
            SMSChatModel later = new SMSChatModel { RowId = 2, IsSelected = true, ChatIdentifier = "+300", HandleService = "SMS" };
            later.MsgModelList.Add(new MessageModel { RowId = 2, IsSelected = true });
            // A conversation whose messages are all deleted; its message's file is still in the
            // source backup.
            SMSChatModel gone = new SMSChatModel { IsSelected = true, IsDeleteData = true, ChatIdentifier = "+200", HandleService = "SMS" };
            gone.MsgModelList.Add(DeletedMessage("gone chat", "+200", "IMG_2.jpg", AbstractData.GetBackupFilePath(source, key2, sourceOverTen)));
            dal.AddSMSItemList.Add(chat);
            dal.AddSMSItemList.Add(later);
            dal.AddSMSItemList.Add(gone);
            // SourceBackupPath supplies the rows and files to copy, and CurrentBackupPath is the
            // backup written into.
            SMSRecovery recovery = new SMSRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            // Four messages succeed: live one, deleted one, later one and gone chat; the
            // unselected message is not counted.
            Assert.Equal(4, recovery.SuccessCount);
            string db = AssertIndexed(current, currentOverTen, Domain, dal.dbKeyName);
            // Sorted by text, the deleted message sits in +100 with its new +500 handle, and the
            // deleted conversation +200 is created with its message.
            Assert.Equal(new[] { "+100|deleted one|+500", "+200|gone chat|+200", "+300|later one|+300", "+100|live one|+100" }, Column(db, Messages));
            // Attachment rows keep their ~/ paths, so deleted one shares IMG_1's path with live
            // one, and gone chat shares IMG_2's with later one.
            Assert.Equal(new[] { "deleted one|~/" + Attach1, "live one|~/" + Attach1, "gone chat|~/" + Attach2, "later one|~/" + Attach2 }, Column(db,
                "SELECT m.text || '|' || a.filename FROM attachment a JOIN message_attachment_join j ON j.attachment_id = a.ROWID JOIN message m ON m.ROWID = j.message_id ORDER BY a.filename, m.text"));
            // Each attachment file is copied into the target under the same key and entered in its
            // index with matching size and digest.
            Assert.Equal("one", File.ReadAllText(AssertIndexed(current, currentOverTen, "MediaDomain", key1)));
            Assert.Equal("two", File.ReadAllText(AssertIndexed(current, currentOverTen, "MediaDomain", key2)));
        }

        [Fact]
        public void DeletedMessagesAreWrittenIntoTheirConversation()
        {
            // Here the same backup is both source and target.
            SetVersions(9, 9);
            string current = BackupWithChat(false);
            SMSDataDAL dal = new SMSDataDAL(current);
            SMSChatModel chat = new SMSChatModel { RowId = 1, IsSelected = true, IsDeleteData = true, ChatIdentifier = "+100", HandleService = "SMS" };
            chat.MsgModelList.Add(new MessageModel { RowId = 1, IsSelected = true });
            // Its PhoneNumber +300 already has handle 2, and the date 300.5 checks that a
            // fractional value is stored as given.
            chat.MsgModelList.Add(new MessageModel { IsSelected = true, IsDeleteData = true, MsgText = "lost", PhoneNumber = "+300", MsgDate = 300.5, IsRead = 1, IsSent = 1 });
            dal.SMSItemList.Add(chat);
            SMSRecovery recovery = new SMSRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = current, CurrentBackupPath = current };

            Assert.True(recovery.StartRecoveryData());

            // Only the deleted message counts; message 1 is already in the database.
            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // The lost message joins chat +100 while taking handle +300, and the three existing
            // messages are unchanged.
            Assert.Equal(new[] { "+300|later one|+300", "+100|live one|+100", "+100|lost|+300", "+100|not selected|+100" }, Column(db, Messages));
            // The row holds date 300.5, is_read 1, is_from_me 1 and cache_has_attachments 0, since
            // the model has no attachment.
            Assert.Equal(new[] { "300.5|1|1|0" }, Column(db, "SELECT date || '|' || is_read || '|' || is_from_me || '|' || cache_has_attachments FROM message WHERE text = 'lost'"));
        }

        [Fact]
        public void MergeWritesNothingWithoutTheSourceDatabaseOrBackupPaths()
        {
            SetVersions(10, 10);
            // The target has an empty database; the source is a bare backup with only its index
            // and no sms.db.
            string current = BackupWithDb(true, b => new SMSDataDAL(b), Domain, DbPath, "");
            string source = TestBackup.Create(true);
            SMSDataDAL dal = new SMSDataDAL(current);
            SMSChatModel chat = new SMSChatModel { RowId = 1, IsSelected = true };
            chat.MsgModelList.Add(new MessageModel { IsSelected = true, IsDeleteData = true, MsgText = "lost" });
            dal.AddSMSItemList.Add(chat);

            // CTDevice needs both paths, and a missing one makes the run return false.
            Assert.False(new SMSRecovery(dal, RecoveryFormat.CTDevice) { CurrentBackupPath = current }.StartRecoveryData());
            Assert.False(new SMSRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source }.StartRecoveryData());
            // DDTDevice with only a source path fails too.
            Assert.False(new SMSRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = source }.StartRecoveryData());
            SMSRecovery recovery = new SMSRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            // With both paths set the run still fails, because the source has no message database
            // to copy from.
            Assert.False(recovery.StartRecoveryData());
            // The chat also goes into SMSItemList so that DDTDevice has a deleted message to
            // write.
            dal.SMSItemList.Add(chat);
            SMSRecovery noSource = new SMSRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };
            // Without SourceBackupPath the DDTDevice run returns false.
            Assert.False(noSource.StartRecoveryData());

            Assert.Equal(0, recovery.SuccessCount + noSource.SuccessCount);
            // No failed run left a message row in the target or any new entry in the source
            // folder.
            Assert.Empty(Column(AbstractData.GetBackupFilePath(current, dal.dbKeyName, true), "SELECT * FROM message"));
            Assert.Equal(new[] { "Manifest.db" }, Directory.GetFileSystemEntries(source).Select(Path.GetFileName));
        }

        [Fact]
        public void MergeAndDeletedWriteFailWhenTheInsertFails()
        {
            SetVersions(10, 10);
            string source = BackupWithChat(true);
            // A chat table with other columns takes no conversation row.
            string current = BackupWithDb(true, b => new SMSDataDAL(b), Domain, DbPath, "DROP TABLE chat; CREATE TABLE chat (ROWID INTEGER PRIMARY KEY, name TEXT);");
            SMSDataDAL dal = new SMSDataDAL(current);
            SMSChatModel chat = new SMSChatModel { RowId = 1, IsSelected = true, ChatIdentifier = "+100", HandleService = "SMS" };
            chat.MsgModelList.Add(new MessageModel { RowId = 1, IsSelected = true });
            dal.AddSMSItemList.Add(chat);
            // Both the copied chat +100 and this deleted conversation +200 need a chat row, so
            // each format meets the failing insert.
            dal.SMSItemList.Add(new SMSChatModel { IsSelected = true, IsDeleteData = true, ChatIdentifier = "+200", HandleService = "SMS" });

            // A failed insert makes StartRecoveryData return false rather than throw.
            Assert.False(new SMSRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData());
            Assert.False(new SMSRecovery(dal, RecoveryFormat.DDTDevice) { SourceBackupPath = source, CurrentBackupPath = current }.StartRecoveryData());
        }
    }
}
