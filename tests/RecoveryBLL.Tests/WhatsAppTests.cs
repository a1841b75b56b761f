/*
 * Tests WhatsApp export in three ways: each chat written as an HTML page or as a text file in a
 * "WhatsApp" folder, and attachments copied into a "WhatsAppAttach" folder. Chats builds one
 * shared set of sessions with text, picture, contact-card and far-future messages, plus a repeated
 * chat name with a null message list. The checks cover escaping, time formats, vCard file naming,
 * the image files copied next to the pages, progress per chat, and which attachments are counted.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.RecoveryData.App;
using RecoveryBLL.Utility;
using SqliteDAO.Model.AppDataModel;
using Xunit;
using static RecoveryBLL.Tests.ExportScratch;

namespace RecoveryBLL.Tests
{
    /// <summary>
    /// WhatsApp chats written as a page or a text file per chat, and their attachments copied.
    /// </summary>
    public class WhatsAppTests
    {
        // 2015-03-02 14:05:06 local time, in seconds since 2001-01-01 UTC
        internal static readonly long Stamp = (long)(new DateTime(2015, 3, 2, 14, 5, 6).ToUniversalTime()
            - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        /// <summary>
        /// Holds three chats: "Alice", a second "Alice" with no messages, and the group "Team".
        /// </summary>
        private static List<ChatSessionModel> Chats()
        {
            ChatSessionModel alice = new ChatSessionModel { ChatName = "Alice", ContactNames = "Alice B" };
            // The angle brackets test that HTML output escapes the text while the text file keeps
            // it as written.
            alice.MsgModelList.Add(new WAMessageModel { MsgDate = Stamp, MsgSentDate = Stamp, IsFromMe = 1, MsgText = "Hi <Alice>" });
            // The picture's RealPath is what the page shows, and RealAttachLocalPath is the file
            // copied into "Attachment".
            alice.MsgModelList.Add(new WAMessageModel
            {
                MsgDate = Stamp, MessageType = MessageTypeEnum.Pic,
                MsgAttachment = new WAmessageAttachModel { RealPath = "thumb.jpg", RealAttachLocalPath = BackupFile("photo") },
            });
            // A date past the calendar's end cannot be written: that message is left out, and the ones after it are still written.
            alice.MsgModelList.Add(new WAMessageModel { MsgDate = 1000000000000m, MsgText = "Far future" });
            // The slash in the card name is removed, so the card is saved as "BobWork.vcf".
            alice.MsgModelList.Add(new WAMessageModel
            {
                MsgDate = Stamp, MessageType = MessageTypeEnum.Contact,
                MsgAttachment = new WAmessageAttachModel { AttachVcardName = "Bob/Work", AttachVcardString = "BEGIN:VCARD" },
            });
            // In a group session each message's PushName is shown with its time.
            ChatSessionModel team = new ChatSessionModel { ChatName = "Team", SessionType = ChatSessionType.GroupSession };
            team.MsgModelList.Add(new WAMessageModel { MsgDate = Stamp, PushName = "Carol", MsgText = "Hello" });
            // Another card of the same name gets a file of its own.
            team.MsgModelList.Add(new WAMessageModel
            {
                MsgDate = Stamp, MessageType = MessageTypeEnum.Contact,
                MsgAttachment = new WAmessageAttachModel { AttachVcardName = "Bob/Work", AttachVcardString = "BEGIN:VCARD 2" },
            });
            return new List<ChatSessionModel> { alice, new ChatSessionModel { ChatName = "Alice", MsgModelList = null }, team };
        }

        [Fact]
        public void ChatsAreWrittenAsPagesWithTheirImagesAndAttachments()
        {
            RecoveryCaches caches = NewExport();
            WhatsAppRecovery recovery = new WhatsAppRecovery(null, RecoveryFormat.HTML);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;

            // Both formats report a SuccessCount of 6 for this same set of chats.
            Assert.True(recovery.StartRecoveryWData(Chats()));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("WhatsApp", Path.GetFileName(folder));
            // A fixed set of images is written into the img folder for the pages to use.
            Assert.Equal(17, Directory.GetFiles(Path.Combine(folder, "img"), "*.png").Length);
            string alice = File.ReadAllText(Path.Combine(folder, "Alice.html"));
            Assert.Contains("<span class=\"right\">14:05:06</span>", alice);
            Assert.Contains("maxwidth=\"330\">Hi &lt;Alice&gt;</td>", alice);
            Assert.Contains("<img src=\"thumb.jpg\" />", alice);
            Assert.Equal("BEGIN:VCARD", File.ReadAllText(Path.Combine(folder, "Attachment", "BobWork.vcf")));
            Assert.Equal("BEGIN:VCARD 2", File.ReadAllText(Path.Combine(folder, "Attachment", "BobWork-1.vcf")));
            // The two vCards and the copied photo are the only files in "Attachment".
            Assert.Equal(3, Directory.GetFiles(Path.Combine(folder, "Attachment")).Length);
            Assert.Contains("Carol 14:05:06", File.ReadAllText(Path.Combine(folder, "Team.html")));
            // The chat without a message list moves the progress but writes no page.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
            // Progress moves once per chat, across all three, including the one without messages.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
            Assert.Equal(6, recovery.SuccessCount);
        }

        [Fact]
        public void ChatsAreWrittenAsTextFiles()
        {
            RecoveryCaches caches = NewExport();
            WhatsAppRecovery recovery = new WhatsAppRecovery(null, RecoveryFormat.TEXT);
            // An empty chat list reports false.
            Assert.False(recovery.StartRecoveryWData(new List<ChatSessionModel>()));

            Assert.True(recovery.StartRecoveryWData(Chats()));

            string[] alice = File.ReadAllLines(Path.Combine(caches.SaveRecoveryPath, "Alice.txt"));
            // The text file starts with the chat name followed by its contact names in brackets.
            Assert.Equal("Alice:[Alice B]", alice[0]);
            Assert.StartsWith("2015-03-02 14:05:06\t\tSent\t\t\tHi <Alice>", alice[3]);
            // The picture message has no sent date and is not from me, so its line starts with
            // "Null" and then "Read".
            Assert.StartsWith("Null\t\tRead", alice[4]);
            // Sorting makes the comparison independent of the order in which files are listed.
            Assert.Equal(new[] { "Alice.txt", "Team.txt" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName).Order());
            Assert.Equal(6, recovery.SuccessCount);
        }

        [Fact]
        public void AttachmentsAreCopiedUnderTheirTitlesAndMissingFilesAreNotCounted()
        {
            RecoveryCaches caches = NewExport();
            WhatsAppRecovery recovery = new WhatsAppRecovery(null, RecoveryFormat.HTML);
            // An empty list reports false; this check runs before progress is recorded, so its
            // events are not in the list.
            Assert.False(recovery.StartRecoveryAttachment(new List<WAmessageAttachModel>(), false));
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;
            // Four of these items have a local path, so progress moves in quarters: 25, 50, 75,
            // 100.
            Assert.True(recovery.StartRecoveryAttachment(new List<WAmessageAttachModel>
            {
                new WAmessageAttachModel { AttachTitle = "beach.jpg", RealAttachLocalPath = BackupFile("photo") },
                new WAmessageAttachModel { AttachTitle = "gone.jpg", RealAttachLocalPath = BackupFile("") + "-gone" },
                // An attachment without a local path is passed over: it is not in the total and does not move the progress.
                new WAmessageAttachModel { AttachTitle = "no file" },
                new WAmessageAttachModel { AttachTitle = "", RealAttachLocalPath = BackupFile("untitled") },
                // A name too long for the file system: the copy fails and is not counted.
                new WAmessageAttachModel { AttachTitle = new string('x', 300) + ".jpg", RealAttachLocalPath = BackupFile("long") },
            }, false));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("WhatsAppAttach", Path.GetFileName(folder));
            Assert.Equal("photo", File.ReadAllText(Path.Combine(folder, "beach.jpg")));
            string untitled = Assert.Single(Directory.GetFiles(folder), f => !f.EndsWith("beach.jpg"));
            // The item with an empty title is saved under a fourteen-digit name with no extension.
            Assert.Matches(@"^\d{14}$", Path.GetFileName(untitled));
            Assert.Equal(new[] { 25.0, 50.0, 75.0, 100.0 }, progress);
            // Only "beach.jpg" and the untitled file count as successes; the missing file and the
            // overlong name do not.
            Assert.Equal(2, recovery.SuccessCount);
        }
    }
}
