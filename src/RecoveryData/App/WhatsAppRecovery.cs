/*
 * Exports WhatsApp chats and attachment files into the recovery output folder and reports progress
 * through the base class's counters and events. StartRecoveryWData prepares the export path. Then,
 * following the format given at construction, it writes one .txt or .html file per chat, using
 * WhatsAppTXTRecovery or WhatsAppHTMLRecovery. Before any page is written, the HTML path copies
 * the template images that the pages refer to. StartRecoveryAttachment copies each attachment
 * under a name taken from its title. Both loops honor pause and skip requests and stop when a save
 * or copy helper returns -39.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsBag.Tool;
using ToolsBag.SysLog;
using SqliteDAO;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.DeviceData;
using SqliteDAO.Utility;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.App
{
    /// <summary>
    /// Class define restore data for WhatsApp
    /// </summary>
    public class WhatsAppRecovery : RecoveryBase
    {
         
        /// <summary>
        /// Chooses between the text writer and the HTML writer; with any other format,
        /// StartRecoveryWData returns false without writing.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;

        public WhatsAppRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        /// <summary>
        /// Returns false for a null or empty list, or when the export folder cannot be created.
        /// Otherwise it returns the writer's result, which is true even when the run stopped early.
        /// </summary>
        public bool StartRecoveryWData(List<ChatSessionModel> messageList)
        {
            bool result = false;
            LogMessager.WriteInfo("-------Start Recovery WhatsApp Message--------");

            if (messageList == null || messageList.Count() == 0)
            {
                return result;
            }
           
            CurrCount = 0;
         
            if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.WhatsApp))
            {
                return false;
            }

            // TotalCount counts chats, while SuccessCount later adds up messages, so the two use
            // different units.
            int count = messageList.Count();
            TotalCount = count;

            switch (_recoveryFormat)
            {
                case RecoveryFormat.HTML:
                    result = CreateHtmlMethod(messageList);
                    break;
                case RecoveryFormat.TEXT:
                    result = CreateTextMethod(messageList);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns false for a null or empty list or when the export folder cannot be prepared;
        /// isInSMS is passed through to CreateWhatsAppAttachExportPath.
        /// </summary>
        public bool StartRecoveryAttachment(List<WAmessageAttachModel> smsAttachList, bool isInSMS)
        {
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }

            RecoveryCaches cacheSingle = RecoveryCaches.CreateInstence();
            if (!cacheSingle.CreateWhatsAppAttachExportPath(RecoveryDataEnum.WhatsAppAttach, isInSMS))
            {
                return false;
            }
          
            // Only attachments with a local path are counted and processed. CurrCount advances
            // once for each of them, so it reaches TotalCount on a full run.
            TotalCount = smsAttachList.FindAll(p => !string.IsNullOrEmpty(p.RealAttachLocalPath)).Count;
            CurrCount = 0;
            SuccessCount = 0;
            DateTime cuttime = DateTime.Now;
            int nullCountNum = 0;

            foreach (WAmessageAttachModel item in smsAttachList)
            {
                if (string.IsNullOrEmpty(item.RealAttachLocalPath))
                {
                    continue;
                }

                // Blocks here while the run is paused. IsSkip, set by a skip request or by the
                // disk-space case, ends the loop.
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                string realPath = item.RealAttachLocalPath;
                if (File.Exists(realPath))
                {
                    string fileNameTmp = RecoveryHelp.CorrectFileName(item.AttachTitle);
                    string fileName = Tools.TryGetFileNameWithoutExtension(fileNameTmp);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // Each nameless attachment moves cuttime forward by one second so names
                        // differ. If the run started at 10:00:00, the first such name ends in
                        // 100001 and the second in 100002.
                        cuttime = cuttime.AddSeconds(1);
                        fileName = cuttime.ToString("yyyyMMddHHmmss");
                    }

                    string extendion = Tools.TryGetExtension(fileNameTmp);
                    string savePath = cacheSingle.CommonSaveFilePath(fileName, extendion, true); 
                    int copyResult = Tools.TryCopyFile(realPath, savePath);
                    if (copyResult != 0)
                    {
                        // When TryCopyFile returns -39, the run is flagged to skip and
                        // OnDiskSpaceException is raised. Any other non-zero result simply does
                        // not count as a success.
                        if (copyResult == -39)
                        {
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }                    
                    }
                    else
                    {
                        SuccessCount++;
                    }
                }
                else if (nullCountNum < 10)
                {
                    nullCountNum++;
                    LogMessager.WriteInfo("Source path is not exit.: " + realPath);
                }

                CurrCount++;
                OnRecoveryCountProgress();
            }

            // Returns true whenever the folder was prepared, even if the loop broke early.
            return true;
        }

        /// <summary>
        /// Writes each chat as a .txt file. Progress advances before the file is saved, so chats
        /// whose path or content fails still count toward CurrCount.
        /// </summary>
        private bool CreateTextMethod(List<ChatSessionModel> smsList)
        {
            WhatsAppTXTRecovery sysTextRecovery = new WhatsAppTXTRecovery();
            string fileExtention = ".txt";
            sysTextRecovery.Culture = this.Culture;
            RecoveryCaches recoverySignle = RecoveryCaches.CreateInstence();

            foreach (ChatSessionModel item in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                string fileName = sysTextRecovery.GetWFileName(item);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }

                CurrCount++;
                OnRecoveryCountProgress();

                string savePath = recoverySignle.CommonSaveFilePath(fileName, fileExtention, true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> contentList = sysTextRecovery.CreateWDataContent(item);
                if (contentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int saveResult = RecoveryHelp.CommonSaveDataToFile(savePath, contentList, false);
                if (saveResult != 0)
                {
                    if (saveResult == -39)
                    {
                        // The disk-space result resets SuccessCount to zero before the loop stops.
                        SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    // Success is counted in messages: a saved chat with 25 messages adds 25, and a
                    // chat with no message list adds nothing.
                    int successCount = item.MsgModelList != null ? item.MsgModelList.Count : 0;
                    SuccessCount += successCount;
                }

                contentList.Clear();
                contentList = null;
            }
            return true;
        }

        /// <summary>
        /// Same loop as CreateTextMethod, but with WhatsAppHTMLRecovery and .html files. The
        /// template images are copied once, before any page is written.
        /// </summary>
        private bool CreateHtmlMethod(List<ChatSessionModel> smsList)
        {
            CopyHtmlTempleteImage();
            WhatsAppHTMLRecovery sysHtmlRecovery = new WhatsAppHTMLRecovery();
            string fileExtention = ".html";
            sysHtmlRecovery.Culture = this.Culture;
            RecoveryCaches recoverySignle = RecoveryCaches.CreateInstence();

            foreach (ChatSessionModel item in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }

                string fileName = sysHtmlRecovery.GetWFileName(item);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }

                CurrCount++;
                OnRecoveryCountProgress();

                string savePath = recoverySignle.CommonSaveFilePath(fileName, fileExtention, true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> contentList = sysHtmlRecovery.CreateWDataContent(item);
                if (contentList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int saveResult = RecoveryHelp.CommonSaveDataToFile(savePath, contentList, false);
                if (saveResult != 0)
                {
                    if (saveResult == -39)
                    {
                        SuccessCount = 0;
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    int successCount = item.MsgModelList != null ? item.MsgModelList.Count : 0;
                    SuccessCount += successCount;
                }

                contentList.Clear();
                contentList = null;
            }
            return true;
        }

        /// <summary>
        /// 拷贝HTML模板文件
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            // Copies every file from htmltemp/message/img under the startup folder into an img
            // folder under the recovery save path, replacing existing files. It returns without
            // copying when htmltemp or its message folder is missing.
            RecoveryCaches recoverySignle = RecoveryCaches.CreateInstence();
            string folderPath = Path.Combine(Tools.GetStartupPath(), "htmltemp");
            if (Directory.Exists(folderPath))
            {
                folderPath = Path.Combine(folderPath, "message");
            }

            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return;
            }


            folderPath = Path.Combine(folderPath, "img");
            string exportTemp = Path.Combine(recoverySignle.SaveRecoveryPath, "img");
            if (!Directory.Exists(exportTemp))
            {
                Directory.CreateDirectory(exportTemp);
            }


            string[] files = Directory.GetFiles(folderPath);
            string destPath = "";
            string fileName = "";
            foreach (string item in files)
            {
                fileName = Path.GetFileName(item);

                destPath = Path.Combine(exportTemp, fileName);

                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }

                if (File.Exists(item))
                {
                    FileInfo f = new FileInfo(item);
                    f.CopyTo(destPath, true);
                }
            }
        }

        /// <summary>
        /// Base-class entry point, which returns false here; WhatsApp export runs through
        /// StartRecoveryWData and StartRecoveryAttachment.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }

        public override void CleanCachesData()
        {
        }
    }
}
