/*
 * Recovers selected bookmarks either back into a device backup database or out to an HTML or CSV
 * file, with the branch picked by the format given at construction. For CTDevice and DDTDevice the
 * work goes to BookmarkDeviceRecovery, and the success count is read back from the data-access
 * object. For file export, selected live and deleted rows are gathered and folders dropped. The
 * chosen Create method then builds every output line in memory and writes the file with one save,
 * updating the inherited progress counters and checking pause and skip on each row.
 */
using System;
using System.Collections.Generic;
using RecoveryBLL.RecoveryData.Bookmark;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SysLog = ToolsBag.SysLog;
using RecoveryBLL.Utility;
namespace RecoveryBLL.RecoveryData
{
    public class BookmarkRecovery : RecoveryBase
    {
        /// <summary>
        /// Set once in the constructor. StartRecoveryData tests it against CTDevice and DDTDevice
        /// first, and only the file branch looks at HTML and CSV.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public BookmarkRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns null only when no data-access object is set. Otherwise it returns a list with
        /// live selected rows first and deleted selected rows after; FindAll gives an empty list
        /// rather than null, so an empty selection yields an empty list. For example, 2 of 3 live
        /// rows and 1 of 4 deleted rows selected give 3 entries.
        /// </summary>
        private List<BookmarkModel> GetRecoverBookmarkData()
        {
            if (RecoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDal is null.");
                return null;
            }

            List<BookmarkModel> recoverBookmark = new List<BookmarkModel>();
            BookmarkDataDAL bookmarkDataDal = (BookmarkDataDAL)RecoverDataDal;

            if (bookmarkDataDal.BookmarkList != null)
            {
                List<BookmarkModel> newBookmarByIsSelected = bookmarkDataDal.BookmarkList.FindAll(n => n.IsSelected);
                if (newBookmarByIsSelected != null)
                {
                    recoverBookmark.AddRange(newBookmarByIsSelected);
                }
            }

            if (bookmarkDataDal.BookmarkDelItemList != null)
            {
                List<BookmarkModel> delBookmarkByIsSelected = bookmarkDataDal.BookmarkDelItemList.FindAll(n => n.IsSelected);
                if (delBookmarkByIsSelected != null)
                {
                    recoverBookmark.AddRange(delBookmarkByIsSelected);
                }
            }
            return recoverBookmark;
        }

        public override bool StartRecoveryData()
        {
            SysLog.LogMessager.WriteInfo("-------Start Recovery bookmark--------");
            bool result = false;
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                // CTDevice needs both backup paths; if either is empty the method returns false
                // before anything runs and without the end log line.
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                BookmarkDataDAL bookmarkDataDal = (BookmarkDataDAL)RecoverDataDal;
                result = new BookmarkDeviceRecovery(bookmarkDataDal, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();
                // The total is read from the data-access object's live and deleted success
                // counters after the merge, not counted by this class.
                SuccessCount = bookmarkDataDal.SuccessCount + bookmarkDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert bookmark data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                // DDTDevice checks only the current backup path; the source path is passed on as
                // it is, even when empty.
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                BookmarkDataDAL bookmarkDataDal = (BookmarkDataDAL)RecoverDataDal;
                result = new BookmarkDeviceRecovery(bookmarkDataDal, SourceBackupPath, CurrentBackupPath).InsertDeletedDataToDataBase();
                SuccessCount = bookmarkDataDal.SuccessCount + bookmarkDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert deleted bookmark data complete! result:" + result);
            }
            else
            {
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;

                // The export folder must exist before the Create methods ask for a file path
                // inside it.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Bookmark)) return false;
                List<BookmarkModel> recoverBookmarkList = GetRecoverBookmarkData();
                if (recoverBookmarkList == null || recoverBookmarkList.Count == 0)
                {
                    SysLog.LogMessager.WriteInfo("Recovery bookmark data is null.");
                    return false;
                }

                //过滤（不恢复文件夹）
                List<BookmarkModel> childBookmarks = recoverBookmarkList.FindAll(b => b.IsFolder == false);
                // Only non-folder rows are exported, so TotalCount is the number of urls. Five
                // selected rows of which 2 are folders give a total of 3, and a selection of only
                // folders returns false.
                if (childBookmarks == null || childBookmarks.Count == 0)
                {
                    SysLog.LogMessager.WriteInfo("Recovery bookmark url data is null.");
                    return false;
                }
                CurrCount = 0;
                TotalCount = childBookmarks.Count;
                // A format other than HTML or CSV matches no case, so result stays false and no
                // file is written.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        result = CreateHtmlMethod(childBookmarks);
                        break;
                    case RecoveryFormat.CSV:
                        result = CreateCsvMethod(childBookmarks);
                        break;
                }
            }
            SysLog.LogMessager.WriteInfo("-------Recovery bookmark End--------");
            return result;
        }

        /// <summary>
        /// Builds the file in memory as the head and body opening, then each row's fragment, then
        /// the closing part, and writes it with one save after the loop.
        /// </summary>
        private bool CreateHtmlMethod(List<BookmarkModel> childBookmarks)
        {
            List<string> contentList = new List<string>();

            List<string> bodyContentList = new List<string>();
            // The one generator is used through two types: the base type for Culture and
            // CreateDataContent, and the cast for the head, body and end sections.
            DetailBaseRecovery bookmarkHtmlRecovery = new BookmarkHTMLRecovery { DataCount = childBookmarks.Count };
            BookmarkHTMLRecovery myBookmarkHtmlRecovery = (BookmarkHTMLRecovery)bookmarkHtmlRecovery;
            contentList.AddRange(myBookmarkHtmlRecovery.GenerateHeadHtml());
            contentList.AddRange(myBookmarkHtmlRecovery.GenerateBodyHtml());
            // Culture is set after the head and body opening are generated and before any row
            // content is built.
            bookmarkHtmlRecovery.Culture = this.Culture;

            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath("bookmarks", ".html", true);
            // With no path the method returns false before the loop, leaving CurrCount at 0 and
            // the success and failure counts as they were.
            if (string.IsNullOrEmpty(filePath))
            {
                SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            foreach (var bookmarkModel in childBookmarks)
            {
                // Each row first goes through CheckSuspendThread. A skip then ends the loop, and
                // the rows already built are still saved below.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                // CurrCount rises before the content is built, so a failed row still counts as
                // processed, both for progress and for the success arithmetic below.
                CurrCount++;
                OnRecoveryCountProgress();
                List<string> dataList = bookmarkHtmlRecovery.CreateDataContent(bookmarkModel);
                if (dataList == null)
                {
                    FailureCount++;
                    SysLog.LogMessager.WriteInfo(string.Format("create {0} data is failed.",_recoveryFormat.ToString()));
                    continue;
                }
                bodyContentList.AddRange(dataList);
            }
            // Rows left unprocessed after a skip count as failures; for example, 10 total, 1 failed
            // and a skip after 4 gives 3 successes and 7 failures.
            SuccessCount = (int)CurrCount - FailureCount;
            FailureCount = (int)TotalCount - SuccessCount;
            contentList.AddRange(bodyContentList);
            contentList.AddRange(myBookmarkHtmlRecovery.GenerateEndHtml());

            int result = RecoveryHelp.CommonSaveDataToFile(filePath, contentList);
            if (result != 0)
            {
                // -39 from the save helper is the out-of-disk-space code; any nonzero value means
                // no row was written.
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                // A failed save replaces the counts worked out above with every row failed.
                FailureCount = (int)TotalCount;
                SuccessCount = 0;
                SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.",_recoveryFormat.ToString()));
            }

            bodyContentList.Clear();
            bodyContentList = null;

            contentList.Clear();
            contentList = null;

            // Returns false when the file save failed.
            return result == 0;
        }

        /// <summary>
        /// Follows the same flow as the HTML export, but a single header line takes the place of
        /// the head, body and end sections, and Culture is set at construction.
        /// </summary>
        private bool CreateCsvMethod(List<BookmarkModel> childBookmarks)
        {
            DetailBaseRecovery bookmarkCsvRecovery = new BookmarkCSVRecovery {DataCount = childBookmarks.Count,Culture = Culture};
            BookmarkCSVRecovery myBookmarkCsvRecovery = (BookmarkCSVRecovery)bookmarkCsvRecovery;

            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath("bookmarks", ".csv", true);
            if (string.IsNullOrEmpty(filePath))
            {
                SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            
            List<string> contentList = new List<string>();
            // The header goes in first, so a saved file always starts with it, even when every row
            // fails or a skip ends the loop at once.
            contentList.Add(myBookmarkCsvRecovery.CreateCSVFileHeadData());
            foreach (var bookmarkModel in childBookmarks)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                CurrCount++;
                OnRecoveryCountProgress();
                List<string> dataList = bookmarkCsvRecovery.CreateDataContent(bookmarkModel);
                if (dataList == null)
                {
                    FailureCount++;
                    SysLog.LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }

                contentList.AddRange(dataList);
            }
            // Uses the same arithmetic as the HTML export: 6 total, all processed, with 2 null
            // results, give 4 successes and 2 failures.
            SuccessCount = (int)CurrCount - FailureCount;
            FailureCount = (int)TotalCount - SuccessCount;
            int result = RecoveryHelp.CommonSaveDataToFile(filePath,contentList);
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                FailureCount = (int)TotalCount;
                SuccessCount = 0;
                SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
            }

            contentList.Clear();
            contentList = null;

            return result == 0;
        }

        public override void CleanCachesData()
        {
        }
    }
}
