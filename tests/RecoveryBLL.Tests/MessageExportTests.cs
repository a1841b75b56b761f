/*
 * Checks how SMSRecovery exports selected conversations to HTML or text files in the Message
 * export folder. FilledDal builds three conversations in an SMSDataDAL, and Msg builds one
 * message, optionally with a file attached. Each test makes a fresh export folder, hands the DAL
 * and a format to SMSRecovery and calls StartRecoveryData. The assertions cover which
 * conversations and messages are written, the success and failure counts and progress values, and
 * attachments copied into MessageAttach. They also check stopping early when IsSkip is set from
 * the progress event.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System.Text.RegularExpressions;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class MessageExportTests
    {
        /// <summary>
        /// Every message gets the same fixed date values, so the HTML check can look for 14:05:09;
        /// with attachPath it also sets IsAttachments and adds one attachment whose FileName is the
        /// file's own name.
        /// </summary>
        private static MessageModel Msg(string text, bool selected, string attachPath = null)
        {
            MessageModel msg = new MessageModel
            {
                MsgText = text, MsgDate = 600000000, MsgDateText = "2020-01-02 14:05:09", IsSelected = selected, IsRead = 1
            };
            if (attachPath != null)
            {
                msg.IsAttachments = true;
                AttachmentModel att = new AttachmentModel();
                att.AttachDetailList.Add(new AttachDetailModel { FileName = Path.GetFileName(attachPath), BackUpFilePath = attachPath });
                msg.AttachmentList.Add(att);
            }
            return msg;
        }

        /// <summary>
        /// Anna: two of three messages selected, one with a photo; Ben: one selected message;
        /// Carl: conversation not selected.
        /// </summary>
        private static SMSDataDAL FilledDal(string folder)
        {
            // The photo lives in the test's export folder so the attachment copy has a real source
            // file.
            string photo = Path.Combine(folder, "IMG_0001.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            SMSDataDAL dal = new SMSDataDAL(null);
            SMSChatModel anna = new SMSChatModel { ContactName = "Anna", ChatIdentifier = "+100", IsSelected = true };
            // Anna's third message ends in U+FFFC, the object replacement character, where the
            // photo stands in the text.
            anna.MsgModelList.AddRange(new[] { Msg("hello anna", true), Msg("secret", false), Msg("see photo\uFFFC", true, photo) });
            SMSChatModel ben = new SMSChatModel { ContactName = "Ben", ChatIdentifier = "+200", IsSelected = true, HandleService = "iMessage" };
            ben.MsgModelList.Add(Msg("hi ben", true));
            // Carl's message is selected but his conversation is not, so nothing of his is
            // written.
            SMSChatModel carl = new SMSChatModel { ContactName = "Carl", ChatIdentifier = "+300", IsSelected = false };
            carl.MsgModelList.Add(Msg("hi carl", true));
            dal.SMSItemList.AddRange(new[] { anna, ben, carl });
            return dal;
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, ".html")]
        [InlineData(RecoveryFormat.TEXT, ".txt")]
        public void ExportWritesAFilePerConversationWithItsSelectedMessagesThenTheAttachments(RecoveryFormat format, string extension)
        {
            string folder = ExportScratch.NewExportFolder();
            SMSRecovery recovery = new SMSRecovery(FilledDal(folder), format);
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            string messageFolder = ExportFolder.TypeFolder(RecoveryDataEnum.Message);
            // There is one file per selected conversation with selected messages, named by
            // ContactName plus the format's extension.
            Assert.Equal(new[] { "Anna" + extension, "Ben" + extension },
                Directory.GetFiles(messageFolder).Select(Path.GetFileName).OrderBy(n => n));
            string anna = File.ReadAllText(Path.Combine(messageFolder, "Anna" + extension));
            Assert.Contains("hello anna", anna);
            Assert.Contains("see photo", anna);
            // The unselected message stays out of Anna's file.
            Assert.DoesNotContain("secret", anna);
            Assert.Contains("hi ben", File.ReadAllText(Path.Combine(messageFolder, "Ben" + extension)));
            // SuccessCount counts written messages: Anna's two selected plus Ben's one make 3, and
            // 2 of 3 gives the 66.67 progress value once rounded to two places.
            Assert.Equal(3, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
            // Anna's two and Ben's one selected messages, then the one attachment against its own total.
            Assert.Equal(new[] { 66.67, 100.0, 100.0 }, progress);
            // The attachment keeps its FileName under the MessageAttach subfolder of the message
            // folder.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(messageFolder, "MessageAttach", "IMG_0001.jpg")));
            if (format == RecoveryFormat.HTML)
            {
                // HTML output also copies 17 png images into an img folder, which the page links
                // by relative path such as img/left_top.png.
                Assert.Equal(17, Directory.GetFiles(Path.Combine(messageFolder, "img"), "*.png").Length);
                Assert.Contains("img/left_top.png", anna);
                // The empty piece after the text's U+FFFC has no attachment of its own, and times use a 24-hour clock.
                Assert.Single(Regex.Matches(anna, "IMG_0001.jpg\" />"));
                Assert.Contains("14:05:09", anna);
            }
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML)]
        [InlineData(RecoveryFormat.TEXT)]
        public void EveryMessageIsWrittenAsReceivedOrSentAndAConversationWithoutSelectedMessagesIsLeftOut(RecoveryFormat format)
        {
            ExportScratch.NewExportFolder();
            SMSDataDAL dal = new SMSDataDAL(null);
            // Eve's four messages cover an unread received one, a bare U+FFFC with no attachment,
            // a date text that is no date, and a sent one; each must still be written and counted.
            SMSChatModel eve = new SMSChatModel { ContactName = "Eve", IsSelected = true };
            MessageModel unread = Msg("are you there?", true);
            unread.IsRead = 0;
            MessageModel undated = Msg("no date", true);
            undated.MsgDateText = "Yesterday";
            MessageModel sent = Msg("last one", true);
            sent.IsSent = 1;
            // An attachment placeholder without its attachment, and a date text that is no date.
            eve.MsgModelList.AddRange(new[] { unread, Msg("\uFFFC", true), undated, sent });
            SMSChatModel fay = new SMSChatModel { ContactName = "Fay", IsSelected = true };
            // Fay's conversation is selected but holds no selected message, so no file is made for
            // her.
            fay.MsgModelList.Add(Msg("not chosen", false));
            dal.SMSItemList.AddRange(new[] { eve, fay });
            SMSRecovery recovery = new SMSRecovery(dal, format);

            Assert.True(recovery.StartRecoveryData());

            string[] files = ExportFolder.Files(RecoveryDataEnum.Message);
            Assert.Equal("Eve", Path.GetFileNameWithoutExtension(Assert.Single(files)));
            // All four of Eve's messages succeed, so none of the odd cases counts as a failure.
            Assert.Equal((4, 0), (recovery.SuccessCount, recovery.FailureCount));
            string text = File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Message, files[0]));
            if (format == RecoveryFormat.HTML)
            {
                // In HTML, a received message's cell has class bg_color2 and a sent one bg_color3.
                Assert.Contains("class=\"bg_color2\" maxwidth=\"330\">are you there?</td>", text);
                Assert.Contains("class=\"bg_color3\" maxwidth=\"330\">last one</td>", text);
            }
            else
            {
                // Text output puts the status word first, Unread for the unread received message
                // and Sent for the sent one, then three tabs before the text.
                Assert.Contains("Unread\t\t\tare you there?", text);
                Assert.Contains("Sent\t\t\tlast one", text);
            }
        }

        [Fact]
        public void ExportReturnsFalseAndWritesNothingWithoutExportFolderOrSelection()
        {
            string folder = ExportScratch.NewExportFolder();
            // With no export path set, StartRecoveryData returns false before writing anything.
            RecoveryCaches.CreateInstence().ViewSetExportPath = null;
            Assert.False(new SMSRecovery(FilledDal(folder), RecoveryFormat.TEXT).StartRecoveryData());

            // A new export folder is made for the second case because the first case cleared the
            // export path.
            ExportScratch.NewExportFolder();
            SMSDataDAL dal = FilledDal(folder);
            // Selected conversations whose messages are all unselected, and an unselected one.
            dal.SMSItemList[0].MsgModelList.ForEach(m => m.IsSelected = false);
            dal.SMSItemList[1].MsgModelList.ForEach(m => m.IsSelected = false);
            SMSRecovery recovery = new SMSRecovery(dal, RecoveryFormat.HTML);
            // No conversation has a selected message left, so the run returns false and leaves no
            // file anywhere under CurrTransferFolder.
            Assert.False(recovery.StartRecoveryData());
            Assert.Empty(Directory.GetFiles(RecoveryCaches.CreateInstence().CurrTransferFolder, "*", SearchOption.AllDirectories));
            Assert.Equal(0, recovery.SuccessCount);
        }

        [Fact]
        public void SkipStopsAfterTheCurrentConversationAndCopiesNoAttachments()
        {
            string folder = ExportScratch.NewExportFolder();
            SMSRecovery recovery = new SMSRecovery(FilledDal(folder), RecoveryFormat.TEXT);
            // The handler sets IsSkip on the first progress report, which comes after Anna's first
            // message.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;

            Assert.True(recovery.StartRecoveryData());

            string messageFolder = ExportFolder.TypeFolder(RecoveryDataEnum.Message);
            // Anna's file is still finished, so the skip takes effect between conversations rather
            // than between messages.
            Assert.Equal(new[] { "Anna.txt" }, Directory.GetFiles(messageFolder).Select(Path.GetFileName));
            // Attachments are copied after all conversations, so a skip leaves MessageAttach
            // uncreated.
            Assert.False(Directory.Exists(Path.Combine(messageFolder, "MessageAttach")));
            // Anna's two messages succeed and Ben's unwritten message counts as a failure, giving
            // (2, 1).
            Assert.Equal(2, recovery.SuccessCount);
            Assert.Equal(1, recovery.FailureCount);
        }

        [Fact]
        public void AttachmentsOfTheSameNameAreKeptApartAndAMissingFileIsPassedOver()
        {
            string folder = ExportScratch.NewExportFolder();
            // Two source files share the name voice.caf in different folders, and gone.jpg is
            // never created.
            Directory.CreateDirectory(Path.Combine(folder, "a"));
            File.WriteAllText(Path.Combine(folder, "a", "voice.caf"), "first");
            File.WriteAllText(Path.Combine(folder, "voice.caf"), "second");
            SMSDataDAL dal = new SMSDataDAL(null);
            SMSChatModel chat = new SMSChatModel { ContactName = "Dora", IsSelected = true };
            chat.MsgModelList.AddRange(new[]
            {
                Msg("\uFFFC", true, Path.Combine(folder, "a", "voice.caf")),
                Msg("\uFFFC", true, Path.Combine(folder, "gone.jpg")),
                Msg("\uFFFC", true, Path.Combine(folder, "voice.caf")),
            });
            dal.SMSItemList.Add(chat);

            Assert.True(new SMSRecovery(dal, RecoveryFormat.HTML).StartRecoveryData());

            string attachFolder = ExportFolder.TypeFolder(RecoveryDataEnum.Message, "MessageAttach");
            // The first voice.caf keeps its name and the second becomes voice-1.caf; the missing
            // gone.jpg is passed over without making the run fail.
            Assert.Equal(new[] { "voice-1.caf", "voice.caf" }, Directory.GetFiles(attachFolder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("first", File.ReadAllText(Path.Combine(attachFolder, "voice.caf")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(attachFolder, "voice-1.caf")));
        }
    }
}
