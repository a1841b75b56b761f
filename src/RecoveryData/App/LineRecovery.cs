/*
 * Exports Line chats and their attachment files into the recovery export folder, reporting
 * progress through the counters and events inherited from RecoveryBase. StartRecoveryLineData
 * prepares the export path, sets TotalCount and then hands the chats to the text or HTML writer
 * chosen by the format given at construction. Both writers save one file per chat, with lines
 * built by a per-format helper. StartRecoveryAttachment copies attachment files on its own path.
 * Every loop calls CheckSuspendThread and checks IsSkip before each item, and a -39 save or copy
 * result stops the run and raises the disk space event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
using ToolsBag.Tool;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using RecoveryBLL.Utility;
using System.IO;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.App
{
    public class LineRecovery : RecoveryBase
    {
        /// <summary>
        /// Holds TEXT only until the constructor overwrites it, so the value passed in always
        /// decides the output format.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.TEXT;

        public LineRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            this._recoveryFormat = recoveryFormat;
        }

        #region Line Message

        public bool StartRecoveryLineData(List<LineChatModel> messageList)
        {
            // Stays false when the format is neither HTML nor TEXT, because the switch has no
            // default branch.
            bool bResult = false;
            LogMessager.WriteInfo("-------Start Recovery Line Message--------");
            if (null == messageList || messageList.Count() == 0)
            { return bResult; }

            // Only CurrCount is reset here; TotalCount is set below from the chat count, and
            // SuccessCount is added to per message by the writers.
            this.CurrCount = 0;
            // Without the export path nothing can be saved, so the run ends before any progress is
            // reported.
            if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Line))
            {
                return false;
            }
            int count = messageList.Count();
            this.TotalCount = count;
            switch (_recoveryFormat)
            {
                case RecoveryFormat.HTML:
                    bResult = CreateHtmlMethod(messageList);
                    break;
                case RecoveryFormat.TEXT:
                    bResult = CreateTextMethod(messageList);
                    break;
            }
            return bResult;
        }
        #endregion

        #region  Line Attachment File

        /// <summary>
        /// Recovery line attachments 
        /// </summary>
        /// <param name="smsAttachList">attachment list</param>
        /// <param name="isInSMS">true:recovery sms and line attachments,false:only recovery line attachments</param>
        /// <returns></returns>
        public bool StartRecoveryAttachment(List<LineAttachModel> smsAttachList, bool isInSMS)
        {
            // An empty or null list returns false, not true, so callers cannot tell it apart from
            // a failure to create the export path.
            if (smsAttachList == null || smsAttachList.Count == 0)
            {
                return false;
            }
            RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
            if (!recoveryCache.CreateLineAttachExportPath(RecoveryDataEnum.LineAttach, isInSMS))
            {
                return false;
            }
            // All three counters are reset, so progress events for attachments start from zero
            // even after a chat export in the same instance.
            TotalCount = smsAttachList.Count();
            CurrCount = 0;
            SuccessCount = 0;
            foreach (LineAttachModel attachment in smsAttachList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                // The title is first corrected into a file name; if no name remains without the
                // extension, the whole corrected title is used instead.
                string orignName = RecoveryHelp.CorrectFileName(attachment.AttachTitle);
                string name = Tools.TryGetFileNameWithoutExtension(orignName);
                if (string.IsNullOrEmpty(name))
                {
                    name = orignName;
                }
                string extent = Tools.TryGetExtension(orignName);
                string destPath = recoveryCache.CommonSaveFilePath(name, extent, true);
                int iret = Tools.TryCopyFile(attachment.AttachLocalPath, destPath);
                // -39 is the disk-full result; it stops the whole run and raises the disk space
                // event. Any other failure moves the progress but is not counted as a success.
                if (iret != 0 && iret == -39)
                {
                    IsSkip = true;
                    OnDiskSpaceException();
                    break;
                }

                // CurrCount moves for every attempted copy, while SuccessCount moves only when the
                // copy result is 0, so progress reaches TotalCount even when some copies fail.
                CurrCount++;
                if (iret == 0)
                {
                    SuccessCount++;
                }
                OnRecoveryCountProgress();
            }
            // Returns true even when the loop ended early on a skip or a full disk; the outcome
            // shows only in the counters and events.
            return true;
        }
        #endregion

        #region Common Method

        /// <summary>
        /// Writes one .txt file per chat, named from the chat's ZNAME through LineTXTRecovery, with
        /// "Unknown" used when that name is empty.
        /// </summary>
        private bool CreateTextMethod(List<LineChatModel> smsList)
        {
            LineTXTRecovery smsTxtRecovery = new LineTXTRecovery();
            string extent = ".txt";
            smsTxtRecovery.Culture = this.Culture;
            RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
            foreach (LineChatModel smsModel in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string fileName = smsTxtRecovery.GetLineFileName(smsModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                // Progress is counted before the path and content steps, so a chat that is skipped
                // by a later continue still advances CurrCount.
                CurrCount++;
                OnRecoveryCountProgress();
                string savePath = recoveryCache.CommonSaveFilePath(fileName, extent, true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                // A null result means the chat or its message list was null; the chat is logged
                // and skipped without a file.
                List<string> smsTxtList = smsTxtRecovery.CreateWDataContent(smsModel);
                if (smsTxtList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }
                int result = RecoveryHelp.CommonSaveDataToFile(savePath, smsTxtList, false);
                if (result != 0)
                {
                    if (result == -39)
                    {
                        // A full disk throws away the whole success tally, not just this chat,
                        // before the run stops.
                        this.SuccessCount = 0;
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                else
                {
                    // SuccessCount counts messages, not files, while TotalCount counts chats; a
                    // saved chat with 5 messages adds 5.
                    int iCount = smsModel.MsgModelList == null ? 0 : smsModel.MsgModelList.Count;
                    this.SuccessCount += iCount;
                }
                //clear memory
                smsTxtList.Clear();
                smsTxtList = null;
            }
            return true;
        }

        /// <summary>
        /// Mirrors CreateTextMethod but writes .html files through LineHTMLRecovery, after the
        /// template images are copied next to them.
        /// </summary>
        private bool CreateHtmlMethod(List<LineChatModel> smsList)
        { 
            //copy images to the export directory
            CopyHtmlTempleteImage();
            LineHTMLRecovery smsHtmlRecovery = new LineHTMLRecovery();
            string extent = ".html";
            smsHtmlRecovery.Culture = this.Culture;
            RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
            foreach (LineChatModel smsModel in smsList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                // The HTML helper names files through its own GetWFileName, not the text helper's
                // GetLineFileName.
                string fileName = smsHtmlRecovery.GetWFileName(smsModel);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "Unknown";
                }
                CurrCount++;
                OnRecoveryCountProgress();
                string savePath = recoveryCache.CommonSaveFilePath(fileName, extent, true);
                if (string.IsNullOrEmpty(savePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }
                List<string> smsTxtList = smsHtmlRecovery.CreateWDataContent(smsModel);
                if (smsTxtList == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", this._recoveryFormat.ToString()));
                    continue;
                }
                int result = RecoveryHelp.CommonSaveDataToFile(savePath, smsTxtList, false);
                if (result != 0)
                {
                    if (result == -39)
                    {
                        this.SuccessCount = 0;
                        this.IsSkip = true;
                        this.OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", this._recoveryFormat.ToString()));
                }
                else
                {
                    int iCount = smsModel.MsgModelList == null ? 0 : smsModel.MsgModelList.Count;
                    this.SuccessCount += iCount;
                }
                //clear memory
                smsTxtList.Clear();
                smsTxtList = null;
            }
            return true;
        }

        // copy html template images
        private void CopyHtmlTempleteImage()
        {
            RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
            // The source is expected at htmltemp/message/img under the startup path. If htmltemp
            // is missing, the path is left unchanged and the Exists check below is false, so no
            // images are copied.
            string smsHtmlTempPath = Path.Combine(Tools.GetStartupPath(), "htmltemp");
            if (Directory.Exists(smsHtmlTempPath))
            {
                smsHtmlTempPath = Path.Combine(smsHtmlTempPath, "message");
            }
            if (!string.IsNullOrEmpty(smsHtmlTempPath) &&
                Directory.Exists(smsHtmlTempPath))
            {
                smsHtmlTempPath = Path.Combine(smsHtmlTempPath, "img");
                // Images go into an img folder under SaveRecoveryPath, which is created when it
                // does not exist yet.
                string destImgPath = Path.Combine(recoveryCache.SaveRecoveryPath, "img");
                if (!Directory.Exists(destImgPath))
                {
                    Directory.CreateDirectory(destImgPath);
                }
                string[] imgNames = Directory.GetFiles(smsHtmlTempPath);
                string destPath = "";
                string fileName = "";
                foreach (string imgPath in imgNames)
                {
                    fileName = Path.GetFileName(imgPath);
                    destPath = Path.Combine(destImgPath, fileName);
                    // Any existing file is deleted first, and CopyTo is also told to overwrite, so
                    // each run replaces the previous images.
                    if (File.Exists(destPath))
                    {
                        File.Delete(destPath);
                    }
                    if (File.Exists(imgPath))
                    {
                        FileInfo fi = new FileInfo(imgPath);
                        fi.CopyTo(destPath, true);
                    }
                }
            }
        }

        #endregion 

        /// <summary>
        /// Holds no cache of its own, so there is nothing to clean up.
        /// </summary>
        public override void CleanCachesData()
        {
        }

        /// <summary>
        /// Always returns false; chats and attachments are exported only through
        /// StartRecoveryLineData and StartRecoveryAttachment.
        /// </summary>
        public override bool StartRecoveryData()
        {
            return false;
        }
    }
}
