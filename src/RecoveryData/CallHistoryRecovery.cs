/*
 * Recovers selected call records, live and deleted, either into a device backup database or out to
 * HTML or text files, with the branch picked by the format given at construction. The file exports
 * group the records by Name and write one file per group, named after the group key, so each
 * group's calls succeed or fail together on that file's save. Progress counts every call
 * processed, but SuccessCount grows only after a group's file is saved. At the end, FailureCount
 * is whatever remains of the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RecoveryBLL.RecoveryData.CallHistory;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SysLog = ToolsBag.SysLog;
using RecoveryBLL.Utility;
namespace RecoveryBLL.RecoveryData
{
    public class CallHistoryRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;

        public CallHistoryRecovery(AbstractData abstractData,RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        /// <summary>
        /// Returns null only when no data-access object is set. Otherwise it returns every selected
        /// record, live ones before deleted ones, with no further filter.
        /// </summary>
        private List<CallHistoryModel> GetRecoverCallHistoryData()
        {
            if (RecoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CallHistoryDal is null.");
                return null;
            }

            List<CallHistoryModel> recoverCallHistory = new List<CallHistoryModel>();
            CallHistoryDataDAL callHistoryDataDal = (CallHistoryDataDAL)RecoverDataDal;

            if (callHistoryDataDal.CallHistoryList != null)
            {
                List<CallHistoryModel> selectedCalls = callHistoryDataDal.CallHistoryList.FindAll(n => n.IsSelected);
                if (selectedCalls != null)
                {
                    recoverCallHistory.AddRange(selectedCalls);
                }
            }

            if (callHistoryDataDal.CallHistoryDelItemList != null)
            {
                List<CallHistoryModel> selectedDeletedCalls = callHistoryDataDal.CallHistoryDelItemList.FindAll(n => n.IsSelected);
                if (selectedDeletedCalls != null)
                {
                    recoverCallHistory.AddRange(selectedDeletedCalls);
                }
            }
            return recoverCallHistory;
        }
        public override bool StartRecoveryData()
        {
            SysLog.LogMessager.WriteInfo("-------Start Recovery CallHistory--------");
            bool result = false;
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                CallHistoryDataDAL callHistoryDataDal = (CallHistoryDataDAL)RecoverDataDal;
                result = new CallHistoryDeviceRecovery(callHistoryDataDal, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();
                // The total comes from the data-access object's live and deleted success counts,
                // read after the merge.
                SuccessCount = callHistoryDataDal.SuccessCount + callHistoryDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert callHistory data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                CallHistoryDataDAL callHistoryDataDal = (CallHistoryDataDAL)RecoverDataDal;
                result = new CallHistoryDeviceRecovery(callHistoryDataDal, SourceBackupPath, CurrentBackupPath).InsertDeletedDataToDataBase();
                SuccessCount = callHistoryDataDal.SuccessCount + callHistoryDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert deleted callHistory data complete! result:" + result);
            }
            else
            {
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.CallHistory)) return false;
                List<CallHistoryModel> recoverCallHistory = GetRecoverCallHistoryData();
                if (recoverCallHistory == null || recoverCallHistory.Count == 0)
                {
                    SysLog.LogMessager.WriteInfo("Recovery CallHistory data is null.");
                    return false;
                }
                // Only HTML and TEXT are handled; for any other format result stays false.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        result = CreateHtmlMethod(recoverCallHistory);
                        break;
                    case RecoveryFormat.TEXT:
                        result = CreateTxtMethod(recoverCallHistory);
                        break; 
                }
            }
            SysLog.LogMessager.WriteInfo("-------Recovery CallHistory End--------");
            return result;
        }
        /// <summary>
        /// Each group's file holds the shared head, a body opening built from the group key, a
        /// table wrapping the group's rows and the end section. The method returns true even when
        /// files fail, so callers read the outcome from SuccessCount and FailureCount.
        /// </summary>
        private bool CreateHtmlMethod(List<CallHistoryModel> callHistoryList)
        {
            CallHistoryHTMLRecovery callHistoryHtmlRecovery = new CallHistoryHTMLRecovery {DataCount = callHistoryList.Count };
            CurrCount = 0;
            TotalCount = callHistoryList.Count;
            // Records with the same Name form one group, in order of first appearance. Three calls
            // from one name and one call from another produce two files.
            var callHistoryGroupByList = callHistoryList.GroupBy(c => c.Name);
            List<string> fileContentList = new List<string>();
            // The head is built once and reused for every file, which is why it is cleared only
            // after the loop.
            List<string> contentHead = callHistoryHtmlRecovery.GenerateHeadHtml();
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (var items in callHistoryGroupByList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string filePath = recoveryCaches.CommonSaveFilePath(items.Key, ".html", true);
                // A group with no path is passed over without counting its calls in CurrCount, so
                // they end up in FailureCount.
                if (string.IsNullOrEmpty(filePath))
                {
                    SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> contentBody = callHistoryHtmlRecovery.GenerateBodyHtml(items.Key);
                List<string> contentDataList = new List<string>();
                int groupCount = 0;
                foreach (var m in items)
                {
                    // A skip inside a group stops at the current call, but the calls gathered so
                    // far are still saved. A group of 5 skipped after 3 writes a file of 3 calls
                    // and adds 3 if the save succeeds; the outer loop then ends.
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        break;
                    }
                    String callContentHtml = callHistoryHtmlRecovery.CreateCallContentHtml(m);
                    contentDataList.Add(callContentHtml);
                    CurrCount++;
                    OnRecoveryCountProgress();
                    groupCount++;
                }

                List<string> contentTableList = callHistoryHtmlRecovery.GenerateHtmlTable(contentDataList);
                List<string> contentEnd = callHistoryHtmlRecovery.GenerateEndHtml();

                fileContentList.AddRange(contentHead);
                fileContentList.AddRange(contentBody);
                fileContentList.AddRange(contentTableList);
                fileContentList.AddRange(contentEnd);

                int result = RecoveryHelp.CommonSaveDataToFile(filePath, fileContentList);
                if (result != 0)
                {
                    if (result == -39)
                    {
                        OnDiskSpaceException();
                        // A -39 result stops all remaining groups, and their calls fall into
                        // FailureCount below. Other save errors are only logged, and the next
                        // group is tried.
                        break;
                    }
                    SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.",_recoveryFormat.ToString()));
                }
                else
                {
                    // The group's calls count as successes only once their file is saved.
                    SuccessCount += groupCount;
                }
                ClearListData(contentBody);
                ClearListData(contentTableList);
                ClearListData(contentEnd);
                // fileContentList is reused for every group, so it must be emptied here or the
                // next file would also hold this group's content.
                ClearListData(fileContentList);
            }
            // Anything not written, whether from a skip, a missing path or a failed save, counts as
            // a failure, for example 30 total with 22 written gives 8.
            FailureCount = (int)TotalCount - SuccessCount;
            ClearListData(contentHead);
            return true;
        }
        /// <summary>
        /// Uses the same grouping and per-file saving as the HTML export, but each file holds only
        /// the content lines of its calls, with no head or table.
        /// </summary>
        private bool CreateTxtMethod(List<CallHistoryModel> callHistoryList)
        {
            CallHistoryTXTRecovery callHistoryTxtRecovery = new CallHistoryTXTRecovery{DataCount = callHistoryList.Count};
            //统计总数
            CurrCount = 0;
            TotalCount = callHistoryList.Count;
            var callHistoryGroupByList = callHistoryList.GroupBy(c => c.Name);
            List<string> contentList = null;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (var items in callHistoryGroupByList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string filePath = recoveryCaches.CommonSaveFilePath(items.Key, ".txt", true);
                if (string.IsNullOrEmpty(filePath))
                {
                    SysLog.LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                // A new list is made for each group, so each file holds only its own calls.
                contentList = new List<string>();
                int groupCount = 0;
                foreach (var m in items)
                {
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        break;
                    }
                    contentList.AddRange(callHistoryTxtRecovery.CreateDataContent(m));
                    CurrCount++;
                    OnRecoveryCountProgress();
                    // groupCount holds the calls gathered for this file and is added to
                    // SuccessCount only if the save succeeds.
                    groupCount++;
                }
                int result = RecoveryHelp.CommonSaveDataToFile(filePath,contentList);
                if (result != 0)
                {

                    if (result == -39)
                    {
                        OnDiskSpaceException();
                        break;
                    }
                    SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.",_recoveryFormat.ToString()));
                }
                else
                {
                    SuccessCount += groupCount;
                }
                ClearListData(contentList);
            }
            // On a fresh instance, 12 calls in groups of 5, 4 and 3, where the group of 4 fails to
            // save with an error other than -39, give 8 successes and 4 failures.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }
        /// <summary>
        /// Empties the list in place, which the caller sees; the null assignment changes only this
        /// method's parameter, not the caller's variable.
        /// </summary>
        private void ClearListData(List<string> dataList)
        {
            if (dataList != null)
            {
                dataList.Clear();
            }
            dataList = null;
        }
        /// <summary>
        /// No cached data to release for call history.
        /// </summary>
        public override void CleanCachesData()
        {
        }
    }
}
