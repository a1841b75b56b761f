/*
 * Recovers selected calendar entries, leaving out reminders, either into a device backup database
 * or out to a text or CSV file, with the branch picked by the format given at construction. The
 * device branches hand the work to CalendarDeviceRecovery and read the success count back from the
 * data-access object. The file branch gathers selected live and deleted entries and passes them to
 * a public Create method. That method resets the progress counters itself, gathers each entry's
 * lines in memory and writes the file with one save.
 */
using System;
using System.Collections.Generic;
using RecoveryBLL.RecoveryData.Calendar;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using SysLog = ToolsBag.SysLog;
using RecoveryBLL.Utility;
namespace RecoveryBLL.RecoveryData
{
    public class CalendarRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;
        public CalendarRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        /// <summary>
        /// Returns null only when no data-access object is set. Otherwise it returns selected
        /// entries that are not reminders, live ones first and deleted ones after. For example, one
        /// selected reminder and two selected events give 2 entries.
        /// </summary>
        private List<CalendarModel> GetRecoverCalendarData()
        {
            if (RecoverDataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CalendarDataDal is null.");
                return null;
            }

            List<CalendarModel> recoverCalendarList = new List<CalendarModel>();
            CalendarDataDAL calendarDataDal = (CalendarDataDAL)RecoverDataDal;
            if (calendarDataDal.CalendarItemList != null)
            {
                List<CalendarModel> newCalendarByIsSelected = calendarDataDal.CalendarItemList.FindAll(n => n.IsSelected && !n.IsReminder);
                if (newCalendarByIsSelected != null)
                {
                    recoverCalendarList.AddRange(newCalendarByIsSelected);
                }
            }
            if (calendarDataDal.CalendarDelItemList != null)
            {
                List<CalendarModel> delCalendarByIsSelected = calendarDataDal.CalendarDelItemList.FindAll(n => n.IsSelected && !n.IsReminder);
                if (delCalendarByIsSelected != null)
                {
                    recoverCalendarList.AddRange(delCalendarByIsSelected);
                }
            }
            return recoverCalendarList;        
        }
        public override bool StartRecoveryData()
        {
            SysLog.LogMessager.WriteInfo("-------Start Recovery calendar--------");
            // CurrCount is reset at the start of every branch, including the device branches,
            // which do not change it here.
            CurrCount = 0;
            bool result = false;
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                CalendarDataDAL calendarDataDal = (CalendarDataDAL)RecoverDataDal;
                result = new CalendarDeviceRecovery(calendarDataDal, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();
                // The total is the data-access object's live plus deleted success counts, read
                // after the merge.
                SuccessCount = calendarDataDal.SuccessCount + calendarDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert Calendar data complete! result:" + result);
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath)) return false;
                CalendarDataDAL calendarDataDal = (CalendarDataDAL)RecoverDataDal;
                result = new CalendarDeviceRecovery(calendarDataDal, SourceBackupPath, CurrentBackupPath).InsertDeletedDataToDataBase();
                SuccessCount = calendarDataDal.SuccessCount + calendarDataDal.DelSuccessCount;
                SysLog.LogMessager.WriteInfo("insert deleted calendar data complete! result:" + result);
            }
            else
            {
                if (string.IsNullOrEmpty(SourceBackupPath)) return false;

                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Calendar)) return false;
                List<CalendarModel> recoverCalendarList = GetRecoverCalendarData();
                if (recoverCalendarList == null || recoverCalendarList.Count == 0)
                {
                    SysLog.LogMessager.WriteInfo("Recovery calendar data is null.");
                    return false;
                }
                // TotalCount is set here and again inside each Create method, so a direct caller
                // of those methods gets the same total.
                TotalCount = recoverCalendarList.Count;
                // Both file exports are called with isCalendar true; any format other than TEXT or
                // CSV leaves result false.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        result = CreateTxtMethod(recoverCalendarList,true);
                        break;
                    case RecoveryFormat.CSV:
                        result = CreateCsvMethod(recoverCalendarList,true);
                        break; 
                }
            }
            SysLog.LogMessager.WriteInfo("-------Recovery Calendar End--------");
            return result;
        }
        /// <summary>
        /// Public, so it can be called with any list. isCalendar goes to the text generator, which
        /// also supplies the file's item name. Each entry becomes the line from GetFileName
        /// followed by its content lines, and the whole file is saved once after the loop.
        /// </summary>
        public bool CreateTxtMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            CalendarTXTRecovery calendarTxt = new CalendarTXTRecovery(isCalendar) {DataCount = calendarList.Count};
            CurrCount = 0;
            TotalCount = calendarList.Count;
            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(calendarTxt.GetRecoveryItemName(), ".txt", true);
            if (string.IsNullOrEmpty(filePath))
            {
                SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> contentList = new List<string>();
            // Unlike the bookmark export, no entry is counted as failed here; an entry counts as
            // soon as its lines are added.
            foreach (var calendarModel in calendarList)
            {
                // A skip ends the loop, and the entries gathered so far are still written below.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                contentList.Add(calendarTxt.GetFileName(calendarModel));
                contentList.AddRange(calendarTxt.CreateDataContent(calendarModel));
                CurrCount++;
                OnRecoveryCountProgress();
                // Every gathered entry counts as a success until a failed save below resets the
                // count; it is not reset here, so earlier successes on this instance add to it.
                SuccessCount++;
            }
            // On a fresh instance, 10 entries with a skip after 7 give 7 successes and 3 failures
            // before the save.
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            int result = RecoveryHelp.CommonSaveDataToFile(filePath, contentList);
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                // No entry was written, so every one counts as a failure.
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
                SysLog.LogMessager.WriteInfo(string.Format("save {0} file failed.",_recoveryFormat.ToString()));
            }

            contentList.Clear();
            contentList = null;
            return result == 0;
        }

        /// <summary>
        /// Follows the same flow as the text export, with one header line first and no name line
        /// per entry.
        /// </summary>
        public bool CreateCsvMethod(List<CalendarModel> calendarList, bool isCalendar)
        {
            CalendarCSVRecovery calendarCsv = new CalendarCSVRecovery(isCalendar) { DataCount = calendarList.Count };
            CurrCount = 0;
            TotalCount = calendarList.Count;

            // The file name comes from the generator's item name, so it depends on isCalendar.
            string filePath = RecoveryCaches.CreateInstence().CommonSaveFilePath(calendarCsv.GetRecoveryItemName(), ".csv", true);
            if (string.IsNullOrEmpty(filePath))
            {
                SysLog.LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }

            List<string> contentList = new List<string>();
            // The header is added before any entry, so a file saved after an immediate skip holds
            // only the header.
            contentList.Add(calendarCsv.CreateCSVFileHeadData());
            foreach (var calendarModel in calendarList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                contentList.AddRange(calendarCsv.CreateDataContent(calendarModel));
                CurrCount++;
                OnRecoveryCountProgress();
                SuccessCount++;
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            int result = RecoveryHelp.CommonSaveDataToFile(filePath, contentList);
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                // No entry was written, so every one counts as a failure.
                FailureCount = Convert.ToInt32(TotalCount);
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
