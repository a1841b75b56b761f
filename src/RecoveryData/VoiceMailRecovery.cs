/*
 * Recovers selected voicemails in one of two ways. When the format is CTDevice, the DAL and both
 * backup paths go to VoiceMailDeviceRecovery for a database merge. For any other format, each
 * selected voicemail's file is copied into the voicemail export folder. The file path picks the
 * selected models through GetRecoverVoiceMailData, then copies them one by one, updating
 * CurrCount, SuccessCount and FailureCount and raising progress after each file.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using RecoveryBLL.Utility;


namespace RecoveryBLL.RecoveryData
{
    public class VoiceMailRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;
        public VoiceMailRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            :base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        /// <summary>
        /// Returns only models with IsSelected true, in list order. It returns null when no DAL is
        /// set, and an empty list when the DAL has no VoiceMailList.
        /// </summary>
        private List<VoiceMailModel> GetRecoverVoiceMailData()
        {
            if (RecoverDataDal == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return null;
            }
            List<VoiceMailModel> voiceMailList = new List<VoiceMailModel>();
            VoiceMailDataDAL voiceMailDataDal = RecoverDataDal as VoiceMailDataDAL;
            if (voiceMailDataDal.VoiceMailList != null)
            {
                List<VoiceMailModel> selectedVoiceMails = voiceMailDataDal.VoiceMailList.FindAll(n => n.IsSelected == true);
                if (selectedVoiceMails != null)
                {
                    voiceMailList.AddRange(selectedVoiceMails);
                }
            }

            return voiceMailList;
        }

        public override bool StartRecoveryData()
        {
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Start Recovery voicemail--------");
            // A failed merge returns false. A successful one falls through to the end log and
            // returns true, with SuccessCount set to the DAL's SuccessCount plus DelSuccessCount.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;
                VoiceMailDataDAL voicemailDataDAL = RecoverDataDal as VoiceMailDataDAL;
                bool result = new RecoveryBLL.RecoveryData.VoiceMail.VoiceMailDeviceRecovery(voicemailDataDAL, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();
                this.SuccessCount = voicemailDataDAL.SuccessCount + voicemailDataDAL.DelSuccessCount;
                ToolsBag.SysLog.LogMessager.WriteInfo("insert voicemail data complete! result:" + result);
                if (!result)
                    return false;
            }
            else
            {
                RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
                List<VoiceMailModel> voiceMailList = GetRecoverVoiceMailData();
                if (voiceMailList == null || voiceMailList.Count == 0)
                {
                    ToolsBag.SysLog.LogMessager.WriteInfo("Recovery voicemail data is null.");
                    return false;
                }

                this.CurrCount = 0;
                this.TotalCount = voiceMailList.Count;

                if (!cachesRecovery.CreateRecoverExportPath(RecoveryDataEnum.VoiceMail))
                {
                    return false;
                }
                foreach (VoiceMailModel voiceMail in voiceMailList)
                {
                    this.CheckSuspendThread();
                    if (this.IsSkip)
                    {
                        break;
                    }
                    // The target name comes from FileName cleaned by CorrectFileName, falling back
                    // to the whole name when no base name can be split off; the content is copied
                    // from FilePath.
                    string oldFileName = RecoveryHelp.CorrectFileName(voiceMail.FileName);
                    string tryFileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                    if (string.IsNullOrEmpty(tryFileName))
                        tryFileName = oldFileName;
                    string extension = ToolsBag.Tool.Tools.TryGetExtension(oldFileName);
                    string saveFileName = cachesRecovery.CommonSaveFilePath(tryFileName, extension,true);
                    int copyResult = ToolsBag.Tool.Tools.TryCopyFile(voiceMail.FilePath, saveFileName);
                    // A -39 result stops the loop through IsSkip and OnDiskSpaceException. Only a
                    // 0 result counts as a success, but every other attempt still advances
                    // progress.
                    if (copyResult == -39)
                    {
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    if (copyResult == 0)
                        this.SuccessCount += 1;

                    CurrCount++;
                    OnRecoveryCountProgress();

                }
                // Items never attempted after a stop count as failures: 5 voicemails, 2 copied
                // before a -39 result, gives FailureCount 3.
                this.FailureCount = Convert.ToInt32(this.TotalCount) - SuccessCount;
            }
            ToolsBag.SysLog.LogMessager.WriteInfo("-------Recovery voicemail end--------");
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
