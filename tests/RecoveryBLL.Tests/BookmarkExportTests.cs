/*
 * Checks how BookmarkRecovery writes selected bookmarks, live and deleted, to an HTML or CSV file
 * in the export folder. FilledDal gives each test four live bookmarks and one deleted one, among
 * them an unselected bookmark, a folder and an untitled one. Each test starts from a new export
 * folder. The assertions pin which rows are written, how titles and links are escaped, the
 * progress and counts, the cases that return false and what a skip saves.
 */
using RecoveryBLL.RecoveryData;
using RecoveryBLL.Utility;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class BookmarkExportTests
    {
        /// <summary>
        /// Only News, the untitled bookmark and the deleted one are written, because Private is
        /// unselected and Favorites is a folder. That gives 3 rows unless a test adds more.
        /// </summary>
        private static BookmarkDataDAL FilledDal()
        {
            BookmarkDataDAL dal = new BookmarkDataDAL(null);
            dal.BookmarkList.Add(new BookmarkModel { Title = "News, daily", Url = "https://news.example/", IsSelected = true });
            dal.BookmarkList.Add(new BookmarkModel { Title = "Private", Url = "https://private.example/", IsSelected = false });
            dal.BookmarkList.Add(new BookmarkModel { Title = "Favorites", IsFolder = true, IsSelected = true });
            dal.BookmarkList.Add(new BookmarkModel { Title = "", Url = "https://untitled.example/", IsSelected = true });
            dal.BookmarkDelItemList.Add(new BookmarkModel { Title = "Deleted", Url = "https://deleted.example/", IsSelected = true, IsDeleteData = true });
            return dal;
        }

        [Fact]
        public void HtmlWritesTheSelectedBookmarksButNoFolders()
        {
            ExportScratch.NewExportFolder();
            BookmarkDataDAL dal = FilledDal();
            // Quotes and markup in a title or URL show as text, and a bookmarklet is listed but not linked.
            dal.BookmarkList.Add(new BookmarkModel { Title = "Q&A <\"daily\">", Url = "https://qa.example/?a=1&b=2", IsSelected = true });
            dal.BookmarkList.Add(new BookmarkModel { Title = "Print", Url = "javascript:window.print()", IsSelected = true });
            // The path "backup" does not exist, and the rows come from the lists already filled.
            // Even so, without any SourceBackupPath the export returns false.
            BookmarkRecovery recovery = new BookmarkRecovery(dal, RecoveryFormat.HTML) { SourceBackupPath = "backup" };
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            string html = File.ReadAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Bookmark, "bookmarks.html"));
            Assert.Contains("<title>Bookmark</title>", html);
            // Five rows are written, the three from FilledDal plus the two added above, so the
            // count is 5 and progress moves 20 points per row.
            Assert.Contains("Total Count:5", html);
            Assert.Contains("<a href=\"https://news.example/\"", html);
            Assert.Contains("https://untitled.example/", html);
            Assert.Contains("https://deleted.example/", html);
            // Title text is HTML-escaped both in the title attribute and in the visible span, and
            // an ampersand in a URL becomes &amp;.
            Assert.Contains("<span title=\"Q&amp;A &lt;&quot;daily&quot;&gt;\" >Q&amp;A &lt;&quot;daily&quot;&gt;</span>", html);
            Assert.Contains("<a href=\"https://qa.example/?a=1&amp;b=2\"", html);
            // A javascript: URL is not used as a link target: href is "#", and the URL appears
            // only in the title attribute.
            Assert.Contains("<a href=\"#\" target=\"_blank\" title=\"javascript:window.print()\" >", html);
            Assert.DoesNotContain("Private", html);
            Assert.DoesNotContain("Favorites", html);
            Assert.Equal(5, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
            Assert.Equal(new[] { 20.0, 40, 60, 80, 100 }, progress);
        }

        [Fact]
        public void CsvWritesAHeadAndARowPerSelectedBookmark()
        {
            ExportScratch.NewExportFolder();
            BookmarkRecovery recovery = new BookmarkRecovery(FilledDal(), RecoveryFormat.CSV) { SourceBackupPath = "backup" };

            Assert.True(recovery.StartRecoveryData());

            // An empty title is written as Unknown Title. The comma inside "News, daily" comes out
            // as &iac; instead of the cell being quoted, so each row keeps two columns.
            Assert.Equal(new[]
            {
                "Title,Url",
                "News&iac; daily,https://news.example/",
                "Unknown Title,https://untitled.example/",
                "Deleted,https://deleted.example/",
            }, File.ReadAllLines(ExportFolder.TypeFolder(RecoveryDataEnum.Bookmark, "bookmarks.csv")));
            Assert.Equal(3, recovery.SuccessCount);
            Assert.Equal(0, recovery.FailureCount);
        }

        [Theory]
        [InlineData(RecoveryFormat.HTML, "bookmarks.html")]
        [InlineData(RecoveryFormat.CSV, "bookmarks.csv")]
        public void AFailedSaveReturnsFalseAndCountsEveryRowAsFailed(RecoveryFormat format, string fileName)
        {
            ExportScratch.NewExportFolder();
            BookmarkRecovery recovery = new BookmarkRecovery(FilledDal(), format) { SourceBackupPath = "backup" };
            // Another file takes the export's name while the rows are gathered, so the save fails.
            recovery.RecoveryProgressEvent += p => File.WriteAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Bookmark, fileName), "other");

            // The handler fills the export's name with another file, so the final save fails. The
            // rows already gathered, 3 here, then count as failures and none as successes.
            Assert.False(recovery.StartRecoveryData());
            Assert.Equal((0, 3), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void ExportReturnsFalseWithoutSourceBackupExportFolderOrSelectedUrl()
        {
            ExportScratch.NewExportFolder();
            // With no SourceBackupPath the export does nothing and returns false.
            Assert.False(new BookmarkRecovery(FilledDal(), RecoveryFormat.CSV).StartRecoveryData());

            // After CleanCaches there is no export folder, and the export also returns false.
            RecoveryCaches.CreateInstence().CleanCaches();
            Assert.False(new BookmarkRecovery(FilledDal(), RecoveryFormat.CSV) { SourceBackupPath = "backup" }.StartRecoveryData());

            ExportScratch.NewExportFolder();
            BookmarkDataDAL nothing = FilledDal();
            nothing.BookmarkList.ForEach(b => b.IsSelected = false);
            nothing.BookmarkDelItemList.ForEach(b => b.IsSelected = false);
            // Nothing selected, or only a folder selected, leaves no row to write. Each case
            // returns false and leaves no file in the transfer folder.
            Assert.False(new BookmarkRecovery(nothing, RecoveryFormat.HTML) { SourceBackupPath = "backup" }.StartRecoveryData());

            BookmarkDataDAL foldersOnly = FilledDal();
            foldersOnly.BookmarkList.ForEach(b => b.IsSelected = b.IsFolder);
            foldersOnly.BookmarkDelItemList.Clear();
            Assert.False(new BookmarkRecovery(foldersOnly, RecoveryFormat.HTML) { SourceBackupPath = "backup" }.StartRecoveryData());
            Assert.Empty(Directory.GetFiles(RecoveryCaches.CreateInstence().CurrTransferFolder, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SkipSavesTheRowsGatheredSoFar()
        {
            ExportScratch.NewExportFolder();
            BookmarkRecovery recovery = new BookmarkRecovery(FilledDal(), RecoveryFormat.CSV) { SourceBackupPath = "backup" };
            // IsSkip set during the first progress report stops the run after that row. The rows
            // gathered so far are still saved, and true is returned.
            recovery.RecoveryProgressEvent += p => recovery.IsSkip = true;

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Title,Url", "News&iac; daily,https://news.example/" }, File.ReadAllLines(ExportFolder.TypeFolder(RecoveryDataEnum.Bookmark, "bookmarks.csv")));
        }
    }
}
