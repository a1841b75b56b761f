/*
 * Recovers selected SMS conversations in one of two ways, chosen by the RecoveryFormat given to
 * the constructor. For CTDevice and DDTDevice, StartRecoveryData hands the DAL and backup paths to
 * MessageDeviceRecovery, which writes them into a database. For any other format it exports files:
 * GetRecoverSMSData narrows each conversation to its selected messages, then one text or HTML file
 * is written per conversation. After that, the attachments of the remaining messages are gathered
 * and copied by StartRecoveryAttachment. All steps share the RecoveryBase counters CurrCount,
 * TotalCount, SuccessCount and FailureCount, and every loop stops once IsSkip is set, which a -39
 * save or copy result does.
 */
using SqliteDAO.DeviceData;
using System;
using System.Collections.Generic;
using System.IO;
using RecoveryBLL.RecoveryData.Message;
using RecoveryBLL.Utility;
using ToolsBag.SysLog;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData
{
    public class SMSRecovery : RecoveryBase
    {
        /// <summary>
        /// Selects the branch taken in StartRecoveryData; the TEXT default is always replaced by
        /// the constructor argument.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;
        public SMSRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            :base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Start recovery message data
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery SMS--------");
            CurrCount = 0;
            bool result = false;
            // Database branch: both backup paths are required. The merge result is returned
            // directly, and SuccessCount becomes the sum of the DAL's SuccessCount and
            // DelSuccessCount read after the merge.
            if (_recoveryFormat == RecoveryFormat.CTDevice)
            {
                if (string.IsNullOrEmpty(SourceBackupPath))
                    return false;
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;
                SMSDataDAL smsDataDAl = RecoverDataDal as SMSDataDAL;
                result = new MessageDeviceRecovery(smsDataDAl, SourceBackupPath, CurrentBackupPath).MergeInsertDataToDataBase();
                this.SuccessCount = smsDataDAl.SuccessCount + smsDataDAl.DelSuccessCount;
                LogMessager.WriteInfo("insert Sms data complete! result:" + result);
                return result;
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                    return false;
                SMSDataDAL smsDataDAl = RecoverDataDal as SMSDataDAL;
                result = new MessageDeviceRecovery(smsDataDAl, SourceBackupPath, CurrentBackupPath).InsertDeletedDataToDataBase();
                this.SuccessCount = smsDataDAl.SuccessCount + smsDataDAl.DelSuccessCount;
                LogMessager.WriteInfo("insert deleted Sms data complete! result:" + result);
                return result;
            }
            else
            {
                // File export branch: the message export folder must exist first. Once past this
                // and the empty check below, the method returns true whatever the writers report.
                if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Message))
                {
                    return false;
                }

                int msgTotalCount = 0;
                // msgTotalCount counts selected messages, not conversations. It stays 0 when the
                // DAL is null or nothing is selected, so a null list never reaches the writers.
                List<SMSChatModel> smsList = GetRecoverSMSData(ref msgTotalCount);
                if (msgTotalCount == 0)
                {
                    LogMessager.WriteInfo("Recovery sms data is null.");
                    return false;
                }
                this.TotalCount = msgTotalCount;
                // Only HTML and TEXT produce files; any other format here leaves result false and
                // writes nothing, and the method still goes on to attachments.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        result = this.CreateHtmlMethod(smsList);
                        break;
                    case RecoveryFormat.TEXT:
                        result = this.CreateTextMethod(smsList);
                        break;
                    default:
                        break;
                }
                // This must run before RecoveryMessageAttachment, because StartRecoveryAttachment
                // replaces TotalCount and CurrCount with attachment figures. Example: 10 selected
                // messages, 7 of them in successfully saved files, gives FailureCount 3.
                this.FailureCount = Convert.ToInt32(this.TotalCount) - SuccessCount;

                // A -39 save result during export sets IsSkip, so no attachments are copied after
                // it.
                if (!IsSkip)
                {
                    RecoveryMessageAttachment(smsList);
                }

                LogMessager.WriteInfo("-------Recovery sms end--------");
            }
            return true;
        }

        /// <summary>
        /// Flattens every AttachDetailModel of every message left in each conversation, in
        /// conversation, message and attachment order, and skips null or empty lists at each level.
        /// Nothing is copied when the result is empty. Because GetRecoverSMSData has already
        /// narrowed MsgModelList, only attachments of selected messages are included.
        /// </summary>
        private void RecoveryMessageAttachment(List<SMSChatModel> smsList)
        {
            List<AttachDetailModel> smsAttachList = null;
            if (smsList != null && smsList.Count > 0)
            {
                smsAttachList = new List<AttachDetailModel>();
                foreach (SMSChatModel sms in smsList)
                {
                    List<MessageModel> msgModelList = sms.MsgModelList;
                    if (msgModelList == null || msgModelList.Count <= 0)
                    {
                        continue;
                    }
                    foreach (MessageModel msgModel in msgModelList)
                    {
                        List<AttachmentModel> attachList = msgModel.AttachmentList;
                        if (attachList == null || attachList.Count <= 0)
                        {
                            continue;
                        }
                        foreach (AttachmentModel attModel in attachList)
                        {
                            if (attModel.AttachDetailList != null && attModel.AttachDetailList.Count > 0)
                            {
                                smsAttachList.AddRange(attModel.AttachDetailList);
                            }
                        }
                    }
                }
            }
            if (smsAttachList != null && smsAttachList.Count > 0)
            {
                this.StartRecoveryAttachment(smsAttachList, true);
            }
        }

        /// <summary>
        /// Copies each attachment into the attachment export folder, restarting the progress count
        /// at zero against the list's count. It returns false only when there is nothing to copy
        /// or the folder cannot be created; individual copy failures do not change the result.
        /// </summary>
        public bool StartRecoveryAttachment(List<AttachDetailModel> smsAttachList, bool isInSMS)
        {
            if (smsAttachList == null || smsAttachList.Count == 0)
                return false;
            RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
            if (!cachesRecovery.CreateSMSAttachExportPath(RecoveryDataEnum.MessageAttach, isInSMS))
            {
                return false;
            }
            this.TotalCount = smsAttachList.Count;
            this.CurrCount = 0;
            foreach (AttachDetailModel attach in smsAttachList)
            {
                // IsSkip is checked after CheckSuspendThread before each copy, so setting it stops
                // the pass before the next item.
                this.CheckSuspendThread();
                if (this.IsSkip)
                {
                    break;
                }
                // The name is cleaned by CorrectFileName, then split into base name and extension;
                // when no base name can be taken, the whole cleaned name is kept as the base.
                string oldFileName = RecoveryHelp.CorrectFileName(attach.FileName);
                string tryFileName = ToolsBag.Tool.Tools.TryGetFileNameWithoutExtension(oldFileName);
                if (string.IsNullOrEmpty(tryFileName))
                    tryFileName = oldFileName;
                string extension = ToolsBag.Tool.Tools.TryGetExtension(oldFileName);
                string saveFileName = cachesRecovery.CommonSaveFilePath(tryFileName, extension, true);
                // A -39 copy result sets IsSkip and raises OnDiskSpaceException, ending the pass.
                // Any other result, success or not, still advances CurrCount, so progress counts
                // attempts rather than copies.
                int result = ToolsBag.Tool.Tools.TryCopyFile(attach.BackUpFilePath, saveFileName);
                if (result == -39)
                {
                    this.IsSkip = true;
                    this.OnDiskSpaceException();
                    break;
                }
                this.CurrCount++;
                this.OnRecoveryCountProgress();
            }
            return true;
        }

        /// <summary>
        /// get recovery message data
        /// </summary>
        private List<SMSChatModel> GetRecoverSMSData(ref int msgTotalCount)
        {
            // Returns null, not an empty list, when no DAL is set; the caller deals with this
            // through msgTotalCount staying 0.
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("SMSDataDal is null.");
                return null;
            }
            List<SMSChatModel> recoveryMsgList = new List<SMSChatModel>();
            SMSDataDAL smsDataDAl = RecoverDataDal as SMSDataDAL;
            if (smsDataDAl.SMSItemList != null)
            {
                // A conversation is kept unless it is explicitly unselected, and only when at least
                // one of its messages is explicitly selected.
                List<SMSChatModel> selectedChatList = smsDataDAl.SMSItemList.FindAll(n => n.IsSelected != false && n.MsgModelList.Exists(m => m.IsSelected == true));
                if (selectedChatList == null || selectedChatList.Count <= 0)
                {
                    return recoveryMsgList;
                }
                // Example: a conversation with 5 messages, 2 of them selected, has its
                // MsgModelList replaced by those 2 and adds 2 to msgTotalCount.
                foreach (SMSChatModel sms in selectedChatList)
                {
                    List<MessageModel> selectedMsgList = sms.MsgModelList.FindAll(m => m.IsSelected == true);
                    if (selectedMsgList != null && selectedMsgList.Count > 0)
                    {
                        // The message list is narrowed in place on the shared model, so the later
                        // export and attachment steps see only selected messages.
                        sms.MsgModelList = selectedMsgList;
                        msgTotalCount += selectedMsgList.Count;
                    }
                }
                // Conversations are added after narrowing, so each returned conversation holds
                // only its selected messages.
                recoveryMsgList.AddRange(selectedChatList);
            }
            return recoveryMsgList;
        }

        /// <summary>
        /// Writes one .txt file per conversation through MessageTXTRecovery and adds each saved
        /// conversation's message count to SuccessCount. It always returns true; failures show only
        /// in the counters and the log.
        /// </summary>
        private bool CreateTextMethod(List<SMSChatModel> smsList)
        {
            MessageTXTRecovery smsTxt = new MessageTXTRecovery();
            string extension = ".txt";

            smsTxt.Culture = this.Culture;
            RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
            foreach (SMSChatModel item in smsList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                    break;
                // A conversation for which GetFileName yields nothing is saved under the name
                // Unknown.
                string oldFileName = smsTxt.GetFileName(item);
                if (string.IsNullOrEmpty(oldFileName))
                    oldFileName = "Unknown";

                // Progress advances by the conversation's selected messages, even for those skipped
                // below because no path or content could be produced.
                CurrCount += item.MsgModelList.FindAll(m => m.IsSelected).Count;
                OnRecoveryCountProgress();

                string saveFileName = cachesRecovery.CommonSaveFilePath(oldFileName, extension,true);
                if (string.IsNullOrEmpty(saveFileName))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> dataContent = smsTxt.CreateDataContent(item);
                if (dataContent == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.",
                        this._recoveryFormat.ToString()));
                    continue;
                }
                // A -39 save result discards all success counted so far by zeroing SuccessCount,
                // sets IsSkip and raises OnDiskSpaceException. Other nonzero results are only
                // logged, and the loop goes on.
                int status = RecoveryHelp.CommonSaveDataToFile(saveFileName, dataContent, false);
                if (status != 0)
                {
                    if (status == -39)
                    {
                        this.SuccessCount = 0;
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    else
                        LogMessager.WriteInfo(string.Format("save {0} file failed.",
                            _recoveryFormat.ToString()));
                }
                else
                {
                    // After narrowing, MsgModelList holds only selected messages, so this equals
                    // the amount added to CurrCount above.
                    int count = item.MsgModelList != null ? item.MsgModelList.Count : 0;
                    this.SuccessCount += count;
                }
                dataContent.Clear();
                dataContent = null;
            }
            return true;
        }

        /// <summary>
        /// Follows the same flow as CreateTextMethod, using MessageHTMLRecovery and .html files,
        /// preceded by copying the HTML template images into an img folder under SaveRecoveryPath.
        /// </summary>
        private bool CreateHtmlMethod(List<SMSChatModel> smsList)
        {
            CopyHtmlTempleteImage();
            MessageHTMLRecovery smsHtml = new MessageHTMLRecovery();
            string extension = ".html";

            smsHtml.Culture = this.Culture;
            RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
            foreach (SMSChatModel item in smsList)
            {
                this.CheckSuspendThread();
                if (this.IsSkip)
                    break;
                string oldFileName = smsHtml.GetFileName(item);
                if (string.IsNullOrEmpty(oldFileName))
                    oldFileName = "Unknown";

                // As in the text export, progress advances before the file is written, by the
                // number of selected messages.
                CurrCount += item.MsgModelList.FindAll(m => m.IsSelected).Count;
                OnRecoveryCountProgress();

                string saveFileName = cachesRecovery.CommonSaveFilePath(oldFileName, extension, true);
                if (string.IsNullOrEmpty(saveFileName))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> dataContent = smsHtml.CreateDataContent(item);
                if (dataContent == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.",
                        this._recoveryFormat.ToString()));
                    continue;
                }
                int status = RecoveryHelp.CommonSaveDataToFile(saveFileName, dataContent, false);
                if (status != 0)
                {
                    // Zeroing SuccessCount here makes the later FailureCount equal the whole
                    // TotalCount; for example, 10 selected messages give FailureCount 10.
                    if (status == -39)
                    {
                        this.SuccessCount = 0;
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    else 
                        LogMessager.WriteInfo(string.Format("save {0} file failed.",
                            _recoveryFormat.ToString()));
                }
                else
                {
                    int count = item.MsgModelList != null ? item.MsgModelList.Count : 0;
                    this.SuccessCount += count;
                }
                dataContent.Clear();
                dataContent = null;
            }
            return true;
        }
        /// <summary>
        /// Copies every file from htmltemp/message/img under the startup path into an img folder
        /// under SaveRecoveryPath, deleting any existing file of the same name first. If htmltemp
        /// is absent, the path stays at htmltemp, fails the second check, and nothing is copied;
        /// the same happens when message is absent.
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            RecoveryCaches cachesRecovery = RecoveryCaches.CreateInstence();
            String htmlTempletePath = Path.Combine(ToolsBag.Tool.Tools.GetStartupPath(), "htmltemp");
            if (Directory.Exists(htmlTempletePath))
            {
                htmlTempletePath = Path.Combine(htmlTempletePath, "message");
            }

            if (!string.IsNullOrEmpty(htmlTempletePath) && Directory.Exists(htmlTempletePath))
            {
                htmlTempletePath = Path.Combine(htmlTempletePath, "img");
                string htmlSavePath = Path.Combine(cachesRecovery.SaveRecoveryPath, "img");
                if (!Directory.Exists(htmlSavePath))
                {
                    Directory.CreateDirectory(htmlSavePath);
                }
                string[] imgPath = Directory.GetFiles(htmlTempletePath);
                string fileName = "";
                string destFileName = "";
                foreach (string path in imgPath)
                {
                    fileName = Path.GetFileName(path);
                    destFileName = Path.Combine(htmlSavePath, fileName);
                    if (File.Exists(destFileName))
                    {
                        File.Delete(destFileName);
                    }
                    if (File.Exists(path))
                    {
                        FileInfo fileInfo = new FileInfo(path);
                        fileInfo.CopyTo(destFileName, true);
                    }
                }
            }
        }

        public override void CleanCachesData()
        {
        }
    }
}
