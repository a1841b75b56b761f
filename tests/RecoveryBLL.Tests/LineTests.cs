/*
 * Checks Line chat export. StartRecoveryLineData writes each chat as an HTML page with its icons
 * and attachments, or as a text file, into a Line folder at the caches' SaveRecoveryPath.
 * StartRecoveryAttachment copies attachment files into a LineAttach folder. Msg builds messages
 * that share one time stamp and ID, and Chats gives two chats named Dan, the second with no
 * message list. Progress moves one step per chat or attachment.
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
    /// Line chats written as a page or a text file per chat, and their attachments copied.
    /// </summary>
    public class LineTests
    {
        private static LineMessageModel Msg(int sender, int type, string text, LineAttachModel attach = null)
        {
            // ZID "771" also shows up as the text of the voice message on the page.
            return new LineMessageModel { ZID = "771", ZTimeStamp = WhatsAppTests.Stamp, ZSender = sender, ZSendStatus = 1, ZContentType = type, MsgText = text, MsgAttachment = attach };
        }

        private static List<LineChatModel> Chats()
        {
            LineChatModel dan = new LineChatModel { ZNAME = "Dan" };
            dan.MsgModelList.AddRange(new[]
            {
                // A picture message without its attachment record is left out, and the messages after it are still written.
                Msg(0, 0, "Morning"), Msg(1, 0, "Hi <Dan>"), Msg(1, 1, null),
                Msg(1, 1, null, new LineAttachModel { AttachTitle = "pic.jpg", AttachLocalPath = BackupFile("picture") }),
                Msg(1, 13, "Bob"), Msg(1, 3, null, new LineAttachModel()),
            });
            // The second chat shares Dan's name but has no message list; only one Dan file is
            // written, and it carries the first chat's messages.
            return new List<LineChatModel> { dan, new LineChatModel { ZNAME = "Dan", MsgModelList = null } };
        }

        [Fact]
        public void ChatsAreWrittenAsPagesWithTheirImagesAndAttachments()
        {
            RecoveryCaches caches = NewExport();
            LineRecovery recovery = new LineRecovery(null, RecoveryFormat.HTML);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += progress.Add;

            Assert.True(recovery.StartRecoveryLineData(Chats()));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("Line", Path.GetFileName(folder));
            // The page's icons are written as 17 PNG files into an img folder beside the pages.
            Assert.Equal(17, Directory.GetFiles(Path.Combine(folder, "img"), "*.png").Length);
            string dan = File.ReadAllText(Path.Combine(folder, "Dan.html"));
            Assert.Contains("<p class=\"date\">14:05:06</p>", dan);
            Assert.Contains("maxwidth=\"330\">Morning</td>", dan);
            // Message text is HTML-escaped.
            Assert.Contains("maxwidth=\"330\">Hi &lt;Dan&gt;</td>", dan);
            Assert.Contains("<img src=\"img/contact.png\" /><span>Bob</span>", dan);
            Assert.Contains("<img src=\"img/voice.png\" /><span>771</span>", dan);
            // The picture's attachment is copied under its title into the Attachment folder.
            Assert.Equal("picture", File.ReadAllText(Path.Combine(folder, "Attachment", "pic.jpg")));
            Assert.Equal(new[] { "Dan.html" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            // Two chats give two steps of 50.
            Assert.Equal(new[] { 50.0, 100.0 }, progress);
            Assert.Equal(6, recovery.SuccessCount);
        }

        [Fact]
        public void ChatsAreWrittenAsTextFiles()
        {
            RecoveryCaches caches = NewExport();
            LineRecovery recovery = new LineRecovery(null, RecoveryFormat.TEXT);
            Assert.False(recovery.StartRecoveryLineData(null));

            Assert.True(recovery.StartRecoveryLineData(Chats()));

            string[] dan = File.ReadAllLines(Path.Combine(caches.SaveRecoveryPath, "Dan.txt"));
            Assert.StartsWith("2015-03-02 14:05:06\t\tSent\t\t\tMorning", dan[3]);
            Assert.StartsWith("2015-03-02 14:05:06\t\tRead\t\t\tHi", dan[4]);
            Assert.Equal(new[] { "Dan.txt" }, Directory.GetFiles(caches.SaveRecoveryPath).Select(Path.GetFileName));
            Assert.Equal(6, recovery.SuccessCount);
        }

        [Fact]
        public void AttachmentsAreCopiedUnderTheirTitlesUntilASkipAndFailedCopiesAreNotCounted()
        {
            RecoveryCaches caches = NewExport();
            LineRecovery recovery = new LineRecovery(null, RecoveryFormat.HTML);
            Assert.False(recovery.StartRecoveryAttachment(new List<LineAttachModel>(), false));
            List<double> progress = new List<double>();
            // The handler sets IsSkip once progress passes 60, which happens after the second
            // attachment, so the third is never copied.
            recovery.RecoveryProgressEvent += p => { progress.Add(p); recovery.IsSkip = p > 60; };

            Assert.True(recovery.StartRecoveryAttachment(new List<LineAttachModel>
            {
                new LineAttachModel { AttachTitle = "pic.jpg", AttachLocalPath = BackupFile("picture") },
                new LineAttachModel { AttachTitle = "gone.jpg", AttachLocalPath = BackupFile("") + "-gone" },
                new LineAttachModel { AttachTitle = "late.jpg", AttachLocalPath = BackupFile("late") },
            }, false));

            string folder = caches.SaveRecoveryPath;
            Assert.Equal("LineAttach", Path.GetFileName(folder));
            // Only pic.jpg lands in the folder, because gone.jpg's source path does not exist and
            // late.jpg was skipped.
            Assert.Equal("picture", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
            // The failed copy of gone.jpg moves the progress but is not a success.
            Assert.Equal(new[] { 33.33, 66.67 }, progress);
            Assert.Equal(1, recovery.SuccessCount);
        }
    }
}
