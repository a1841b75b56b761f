/*
 * Recovers reminders, meaning calendar entries flagged as reminders, either into a device backup
 * or out to text or CSV files. The device formats hand the reminder data layer to a
 * ReminderDeviceRecovery and copy its success counts. The export formats gather the selected
 * reminders and pass them to the text or CSV writer inherited from CalendarRecovery.
 */
using System.Collections.Generic;
using ToolsBag.SysLog;
using RecoveryBLL.Utility;
using RecoveryBLL.RecoveryData.Reminder;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData
{
    public class ReminderRecovery : CalendarRecovery
    {
        /// <summary>
        /// Kept here as well as passed to the base constructor, because this class branches on the
        /// format itself.
        /// </summary>
        private RecoveryFormat _recoveryFormat;

        public ReminderRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData, recoveryFormat)
        {
            _recoveryFormat = recoveryFormat;
        }
        /// <summary>
        /// Returns null only when no data object was given; otherwise it returns a new list, which
        /// may be empty.
        /// </summary>
        private List<CalendarModel> GetRecoverReminderData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return null;
            }
            List<CalendarModel> recoverReminderList = new List<CalendarModel>();
            ReminderDataDAL reminderDataDal = (ReminderDataDAL)this.RecoverDataDal;
            //恢复历史数据
            if (reminderDataDal.ReminderItemList != null)
            {
                // Only entries that are both selected and flagged as reminders are taken, current
                // ones first and deleted ones after them.
                List<CalendarModel> modelList = reminderDataDal.ReminderItemList.FindAll(n => n.IsSelected == true && n.IsReminder == true);
                if (modelList != null)
                {
                    recoverReminderList.AddRange(modelList);
                }
            }
            //删除类型
            if (reminderDataDal.ReminderDelItemList != null)
            {
                List<CalendarModel> delModelList = reminderDataDal.ReminderDelItemList.FindAll(n => n.IsSelected == true && n.IsReminder == true);
                if (delModelList != null)
                {
                    recoverReminderList.AddRange(delModelList);
                }
            }
            return recoverReminderList;
        }

        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Reminder--------");
            CurrCount = 0;

            bool result = false;
            // The merge branch needs both backup paths; the deleted-data branch below checks only
            // the current one.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                ReminderDataDAL reminderData = (ReminderDataDAL)RecoverDataDal;
                ReminderDeviceRecovery reminderDeviceRecovery = new ReminderDeviceRecovery(reminderData, SourceBackupPath, CurrentBackupPath);
                result = reminderDeviceRecovery.MergeInsertDataToDataBase();

                // SuccessCount is the sum of the data object's current and deleted counters after
                // the device step.
                SuccessCount = reminderData.SuccessCount + reminderData.DelSuccessCount;
                LogMessager.WriteInfo("insert reminder data complete! result:" + result);
                return result;
            }
            if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                ReminderDataDAL reminderData = (ReminderDataDAL)RecoverDataDal;
                ReminderDeviceRecovery reminderDeviceRecovery = new ReminderDeviceRecovery(reminderData, SourceBackupPath, CurrentBackupPath);
                result = reminderDeviceRecovery.InsertDeletedDataToDataBase();
                SuccessCount = reminderData.SuccessCount + reminderData.DelSuccessCount;
                LogMessager.WriteInfo("insert deleted reminder data complete! result:" + result);
                return result;
            }
            else
            {
                // Export reads from the source backup and needs the reminder export folder, so a
                // failure of either ends the run before any file is written.
                if (string.IsNullOrEmpty(SourceBackupPath))
                {
                    return false;
                }
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Reminder))
                {
                    return false;
                }
                List<CalendarModel> reminderList = GetRecoverReminderData();
                if (reminderList == null || reminderList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery Reminder data is null.");
                    return false;
                }

                // Set before the writers run so that their count-based progress has a non-zero
                // total.
                TotalCount = reminderList.Count;
                // Only TEXT and CSV are handled; any other export format leaves result false.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.TEXT:
                        result = CreateTxtMethod(reminderList,false);
                        break;
                    case RecoveryFormat.CSV:
                        result = CreateCsvMethod(reminderList,false);
                        break;
                }
            }
           
            LogMessager.WriteInfo("-------Recovery Reminder End--------");
            // For export, this is the writer's result; the device branches have already returned
            // by this point.
            return result;
        }

        public override void CleanCachesData()
        {
        }
    }
}
