/*
 * Recovers Safari history in one of three ways, chosen by the format passed to the constructor. It
 * can merge selected entries into a device backup database, insert only deleted entries into that
 * database, or export the selected entries to an HTML or CSV file. StartRecoveryData is the single
 * entry point. For a file export it asks the shared RecoveryCaches instance to create the per-type
 * folder, gathers the selected entries through GetRecoversafariHistoryData and passes them to
 * CreateHtmlMethod or CreateCsvMethod. Both writers update the base class counters, check for
 * pause and skip between entries, and write the whole output with one call to RecoveryHelp.
 */
#region

using System;
using System.Collections.Generic;
using RecoveryBLL.RecoveryData.SafariHistory;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;

#endregion

namespace RecoveryBLL
{
    public class SafariHistoryRecovery : RecoveryData.RecoveryBase
    {
        /// <summary>
        /// Set once at construction. StartRecoveryData branches on it, and both file writers put
        /// its name into their log messages.
        /// </summary>
        private RecoveryData.RecoveryFormat _recoveryFormat;

        public SafariHistoryRecovery(AbstractData abstractData, RecoveryData.RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Collects the entries the user selected from the DAL, live entries first and deleted ones
        /// after, so the export keeps that order. It returns null when no DAL is set and an empty
        /// list when neither list has a selected entry. The cast throws if RecoverDataDal is a
        /// different DAL type.
        /// </summary>
        private List<SafariHistoryModel> GetRecoversafariHistoryData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDal is null.");
                return null;
            }

            //Get Recovery DataModel
            List<SafariHistoryModel> tempSafariHistoryList = new List<SafariHistoryModel>();
            SafariHistoryDataDAL recorverSafariHistoryDataDal = (SafariHistoryDataDAL)RecoverDataDal;
            // Either list may be null on its own; a null list adds nothing.
            if (recorverSafariHistoryDataDal.SafariHistoryList != null)
            {
                List<SafariHistoryModel> safariHistoryList =
                    recorverSafariHistoryDataDal.SafariHistoryList.FindAll(n => n.IsSelected);

                if (safariHistoryList != null)
                {
                    tempSafariHistoryList.AddRange(safariHistoryList);
                }
            }
            if (recorverSafariHistoryDataDal.SafariHistoryDelItemList != null)
            {
                List<SafariHistoryModel> safariHistoryDelItemList =
                    recorverSafariHistoryDataDal.SafariHistoryDelItemList.FindAll(n => n.IsSelected);

                if (safariHistoryDelItemList != null)
                {
                    tempSafariHistoryList.AddRange(safariHistoryDelItemList);
                }
            }

            return tempSafariHistoryList;
        }

        /// <summary>
        /// Start Recovery Data
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery SafariHistory--------");
            // Reset so progress starts at zero for this run; the file writers raise it once for
            // each entry they attempt.
            CurrCount = 0;
            bool result = false;

            #region CTBackup

            // The merge path needs both the source and the current backup path. If either is
            // missing, the run returns false before the end line is logged.
            if (_recoveryFormat == RecoveryData.RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }

                var data = (SafariHistoryDataDAL)RecoverDataDal;

                SafariHistoryDeviceRecovery safariHistoryDeviceRecover =
                    new SafariHistoryDeviceRecovery(data, SourceBackupPath, CurrentBackupPath);

                result = safariHistoryDeviceRecover.MergeInsertDataToDataBase();

                // The counts come from the DAL after the device recovery has run, with live and
                // deleted successes added together.
                SuccessCount = data.SuccessCount + data.DelSuccessCount;

                LogMessager.WriteInfo("insert SafariHistory data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryData.RecoveryFormat.DDTDevice)
            {
                // This path inserts only deleted entries and requires only the current backup
                // path. The source path is passed on as it is, even when it is empty.
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }

                var data = (SafariHistoryDataDAL)RecoverDataDal;

                SafariHistoryDeviceRecovery safariHistoryDeviceRecover =
                    new SafariHistoryDeviceRecovery(data, SourceBackupPath, CurrentBackupPath);

                result = safariHistoryDeviceRecover.InsertDeletedDataToDataBase();

                SuccessCount = data.SuccessCount + data.DelSuccessCount;

                LogMessager.WriteInfo("insert deleted SafariHistory data complete! result:" + result);
            }
            #endregion //CTBackup
            else
            {
                // Creates the per-type export folder and sets the shared save path that
                // CommonSaveFilePath reads later. If this fails, no file path could be produced,
                // so the run stops here.
                if (!Utility.RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryData.RecoveryDataEnum.SafariHistory))
                {
                    return false;
                }

                List<SafariHistoryModel> safariHistoryList = GetRecoversafariHistoryData();

                // An empty selection counts as failure: nothing is written and the end log line is
                // skipped.
                if (safariHistoryList == null || safariHistoryList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery SafariHistory data is null.");
                    return false;
                }

                // Both writers compute FailureCount from TotalCount.
                TotalCount = safariHistoryList.Count;

                switch (_recoveryFormat)
                {
                    case RecoveryData.RecoveryFormat.HTML:
                        result = CreateHtmlMethod(safariHistoryList);
                        break;
                    case RecoveryData.RecoveryFormat.CSV:
                        result = CreateCsvMethod(safariHistoryList);
                        break;
                    // Any other format value falls back to HTML output.
                    default:
                        result = CreateHtmlMethod(safariHistoryList);
                        break;
                }
            }

            LogMessager.WriteInfo("-------Recovery SafariHistory End--------");

            return result;
        }

        /// <summary>
        /// Builds the whole page in memory and writes it once at the end: the header, one block per
        /// entry, then the closing markup. Returns false when saving fails, with every entry
        /// counted as failed.
        /// </summary>
        private bool CreateHtmlMethod(List<SafariHistoryModel> safariHistoryList)
        {
            List<string> contentList = new List<string>();
            List<string> bodyContentList = new List<string>();
            // The bookmark HTML renderer is reused for history entries. The base-typed reference
            // and the cast reference below point to the same object.
            RecoveryData.DetailBaseRecovery safariHistoryHTMLRecovery =
                new RecoveryData.Bookmark.BookmarkHTMLRecovery(false)
                    {
                        DataCount = safariHistoryList.Count
                    };

            var tempSafariHistoryHtml = safariHistoryHTMLRecovery as RecoveryData.Bookmark.BookmarkHTMLRecovery;

            //Generate Head HTML
            contentList.AddRange(tempSafariHistoryHtml.GenerateHeadHtml());
            //Generate Body HTML
            contentList.AddRange(tempSafariHistoryHtml.GenerateBodyHtml());

            safariHistoryHTMLRecovery.Culture = Culture;


            string filePath = Utility.RecoveryCaches.CreateInstence()
                .CommonSaveFilePath("SafariHistory", ".html", true);

            // A null or empty path means no save folder or file name was available. The counters
            // are left as they are in that case.
            if (string.IsNullOrEmpty(filePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            foreach (SafariHistoryModel safariHistoryModel in safariHistoryList)
            {
                // A pause request blocks here, and a skip request ends the loop between entries.
                CheckSuspendThread();

                if (IsSkip)
                {
                    break;
                }

                // Progress counts every attempted entry, including those whose content fails to
                // render.
                CurrCount++;
                OnRecoveryCountProgress();

                List<string> resultList = safariHistoryHTMLRecovery.CreateDataContent(safariHistoryModel);

                // A failed entry is logged and left out of the page. Because it is not counted as
                // a success, it ends up in FailureCount.
                if (resultList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));

                    continue;
                }
                bodyContentList.AddRange(resultList);

                SuccessCount++;
            }

            contentList.AddRange(bodyContentList);
            //Generate End Html
            contentList.AddRange(tempSafariHistoryHtml.GenerateEndHtml());

            // RecoveryHelp returns 0 on success and a negative code otherwise; -39 is the only
            // code that also raises OnDiskSpaceException. The helper also empties contentList.
            int resultCreateFile = Utility.RecoveryHelp.CommonSaveDataToFile(filePath, contentList);

            if (resultCreateFile != 0)
            {
                if (resultCreateFile == -39)
                {
                    OnDiskSpaceException();
                }

                LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
            }
            else
            {
                // Entries never reached because of a skip also count as failures. For example,
                // with TotalCount 10, a skip after 4 successes gives FailureCount 6.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }

            //Clean Caches Data
            bodyContentList.Clear();
            bodyContentList = null;
            contentList.Clear();
            contentList = null;

            return resultCreateFile == 0;
        }

        /// <summary>
        /// CSV export follows the same flow as HTML: a header line, one line per entry, then a
        /// single write. It too returns false after a failed save, with every entry counted as
        /// failed.
        /// </summary>
        private bool CreateCsvMethod(List<SafariHistoryModel> safariHistoryList)
        {
            // The bookmark CSV renderer is reused for history entries, and its Culture is set
            // before any line is produced.
            RecoveryData.DetailBaseRecovery safariHistoryCSVRecovery =
                new RecoveryData.Bookmark.BookmarkCSVRecovery(false)
                    {
                        DataCount = safariHistoryList.Count
                    };
            safariHistoryCSVRecovery.Culture = Culture;
            Utility.RecoveryCaches cachesInstence = Utility.RecoveryCaches.CreateInstence();

            RecoveryData.Bookmark.BookmarkCSVRecovery tempSafariHistoryCSV = safariHistoryCSVRecovery as RecoveryData.Bookmark.BookmarkCSVRecovery;
            string filePath = cachesInstence.CommonSaveFilePath("SafariHistory", ".csv", true);

            if (string.IsNullOrEmpty(filePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> contentList = new List<string>();
            // The header is always the first line. So even if every entry fails or the run is
            // skipped at once, the list is not empty and a file holding only the header is
            // written.
            contentList.Add(tempSafariHistoryCSV.CreateCSVFileHeadData());

            foreach (SafariHistoryModel safariHistoryModel in safariHistoryList)
            {
                CheckSuspendThread();

                if (IsSkip)
                {
                    break;
                }

                CurrCount++;
                OnRecoveryCountProgress();

                List<string> resultList = safariHistoryCSVRecovery.CreateDataContent(safariHistoryModel);

                // As in the HTML writer, an entry that fails to render is logged, left out and not
                // counted as a success.
                if (resultList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));

                    continue;
                }

                contentList.AddRange(resultList);

                SuccessCount++;
            }

            int resultCreateFile = Utility.RecoveryHelp.CommonSaveDataToFile(filePath, contentList);

            if (resultCreateFile != 0)
            {
                if (resultCreateFile == -39)
                {
                    OnDiskSpaceException();
                }

                LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
            }
            else
            {
                // Same arithmetic as the HTML writer: failed and unreached entries make up the gap
                // between SuccessCount and TotalCount.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }

            //Clean Caches Data
            contentList.Clear();
            contentList = null;

            return resultCreateFile == 0;
        }

        /// <summary>
        /// Nothing to release here; the lists the writers build are local to each call.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
