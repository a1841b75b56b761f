/*
 * Recovers notes either into a device backup or out to files, with the note attachments copied
 * afterwards. The two device formats hand the note data layer to a NoteDeviceRecovery and copy its
 * success counts. Other formats gather the selected current and deleted notes, pick an HTML, CSV
 * or text writer, and save one file per note. They then copy every attachment of those notes
 * unless the run was skipped. IsSkip is shared by both loops: the note loop sets it on a -39 save
 * result, which also keeps the attachment step from running.
 */
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using RecoveryBLL.Utility;
using RecoveryBLL.RecoveryData.Notes;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData
{
    public class NoteRecovery : RecoveryBase
    {
        private RecoveryFormat _recoveryFormat;

        public NoteRecovery(AbstractData abstractData, RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }
        /// <summary>
        /// Returns the selected notes from the current list followed by those from the deleted
        /// list; it returns null only when no data object was given, and an empty list when nothing
        /// is selected.
        /// </summary>
        private List<NoteModel> GetRecoverNoteData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("NoteDataDAL is null.");
                return null;
            }
            List<NoteModel> recoverNoteList = new List<NoteModel>();
            NoteDataDAL noteDataDal = (NoteDataDAL)this.RecoverDataDal;
            //恢复历史数据
            if (noteDataDal.NoteItemList != null)
            {
                List<NoteModel> modelList = noteDataDal.NoteItemList.FindAll(n => n.IsSelected == true);
                if (modelList != null)
                {
                    recoverNoteList.AddRange(modelList);
                }
            }
            //删除类型
            if (noteDataDal.NoteDelItemList != null)
            {
                List<NoteModel> delModelList = noteDataDal.NoteDelItemList.FindAll(n => n.IsSelected == true);
                if (delModelList != null)
                {
                    recoverNoteList.AddRange(delModelList);
                }
            }
            return recoverNoteList;
        }

        /// <summary>
        /// The device branches return the merge's or the deleted-note write's result, and false
        /// for a missing path.
        /// </summary>
        public override bool StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery note--------");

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
                // The cast requires the constructor's data object to be a NoteDataDAL;
                // SuccessCount is the sum of that object's current and deleted counters.
                NoteDataDAL noteData = (NoteDataDAL)RecoverDataDal;
                NoteDeviceRecovery noteDeviceRecovery = new NoteDeviceRecovery(noteData, SourceBackupPath, CurrentBackupPath);
                bool result = noteDeviceRecovery.MergeInsertDataToDataBase();

                SuccessCount = noteData.SuccessCount + noteData.DelSuccessCount;
                LogMessager.WriteInfo("insert note data complete! result:" + result);
                return result;
            }
            else if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                NoteDataDAL noteData = (NoteDataDAL)RecoverDataDal;
                NoteDeviceRecovery noteDeviceRecovery = new NoteDeviceRecovery(noteData, SourceBackupPath, CurrentBackupPath);
                bool result = noteDeviceRecovery.InsertDeletedDataToDataBase();
                SuccessCount = noteData.SuccessCount + noteData.DelSuccessCount;
                LogMessager.WriteInfo("insert deleted note data complete! result:" + result);
                return result;
            }
            else
            {
                // Unlike the device branches, export does not check SourceBackupPath; it only
                // needs the note export folder to be created first.
                RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
                if (!recoveryCache.CreateRecoverExportPath(RecoveryDataEnum.Note))
                {
                    return false;
                }
                List<NoteModel> noteList = GetRecoverNoteData();
                if (noteList == null || noteList.Count == 0)
                {
                    LogMessager.WriteInfo("Recovery note data is null.");
                    return false;
                }
                // TotalCount is set from a non-empty list before the loop, so the per-note
                // progress rate never divides by zero.
                CurrCount = 0;
                TotalCount = noteList.Count;
                string extenName = "";
                DetailBaseRecovery noteRecovery = null;
                // Each writer turns one note into the file's lines and a name; the extension
                // chosen here is paired with it for every file of the run.
                switch (_recoveryFormat)
                {
                    case RecoveryFormat.HTML:
                        extenName = ".html";
                        noteRecovery = new NoteHTMLRecovery();
                        break;
                    case RecoveryFormat.CSV:
                        extenName = ".csv";
                        noteRecovery = new NoteCSVRecovery();
                        break;
                    case RecoveryFormat.TEXT:
                        extenName = ".txt";
                        noteRecovery = new NoteTXTRecovery();
                        break;
                }
                noteRecovery.Culture = Culture;
                foreach (var noteItem in noteList)
                {
                    // A pause is honoured before the skip check, so a run that is resumed after a
                    // skip request still stops at the next note.
                    CheckSuspendThread();
                    if (IsSkip)
                    {
                        break;
                    }
                    //生成文件名
                    string fileName = noteRecovery.GetFileName(noteItem);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = "Unknown";
                    }
                    // Because progress is counted and reported before the path and content are
                    // built, a note that fails later still advances progress and is counted as a
                    // failure through FailureCount = TotalCount - SuccessCount.
                    CurrCount++;
                    //每条记录都发送进度信号量
                    OnRecoveryCountProgress();
                    string filePath = recoveryCache.CommonSaveFilePath(fileName, extenName, true);
                    if (string.IsNullOrEmpty(filePath))
                    {
                        LogMessager.WriteInfo("Create file path is failed.");
                        continue;
                    }
                    List<string> dataContent = noteRecovery.CreateDataContent(noteItem);
                    if (dataContent == null)
                    {
                        LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                        continue;
                    }
                    int result = RecoveryHelp.CommonSaveDataToFile(filePath, dataContent);
                    if (result != 0)
                    {
                        if (result == -39)
                        {
                            // Setting IsSkip here, and not just breaking, is what keeps the
                            // attachment step from running after this result.
                            IsSkip = true;
                            OnDiskSpaceException();
                            break;
                        }
                        LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                    }
                    else
                    {
                        // Only a successful save counts here.
                        SuccessCount++;
                    }
                    dataContent.Clear();
                    dataContent = null;
                }
                // For example, 8 notes with 6 saved give FailureCount 2, whether the other two
                // failed or were never reached because of a skip.
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;

                //处理NoteAttach
                if (!IsSkip)
                {
                    RecoveryNoteAttachment(noteList);
                }
            }
            LogMessager.WriteInfo("-------Recovery note end--------");
            // Export returns true even when no note was saved; only a failed folder creation or an
            // empty selection return false.
            return true;
        }

        /// <summary>
        /// Flattens the attachment lists of all given notes into one list, skipping notes with null
        /// or empty lists, and copies the attachments only if at least one was found.
        /// </summary>
        private void RecoveryNoteAttachment(List<NoteModel> noteList)
        {
            List<NoteAttachment> noteAttList = null;
            if (noteList != null && noteList.Count > 0)
            {
                noteAttList = new List<NoteAttachment>();
                foreach (var noteModel in noteList)
                {
                    List<NoteAttachment> attList = noteModel.AttachmentList;
                    if (attList != null && attList.Count > 0)
                    {
                        foreach (var noteattModel in attList)
                        {
                            noteAttList.Add(noteattModel);
                        }
                    }
                }
            }
            if (noteAttList != null && noteAttList.Count > 0)
            {
                StartRecoveryAttachment(noteAttList, true);
            }
        }
        /// <summary>
        /// Copies each attachment's backup file into the attachment export folder under a corrected
        /// name. It returns false for an empty list or a failed folder creation, and true
        /// otherwise. It does not touch the success, failure or progress counts, and it passes over
        /// any non-zero copy result other than -39 silently.
        /// </summary>
        public bool StartRecoveryAttachment(List<NoteAttachment> noteAttachList, bool isInNote)
        {
            if (noteAttachList == null || noteAttachList.Count == 0)
            {
                return false;
            }
            RecoveryCaches recoveryCache = RecoveryCaches.CreateInstence();
            if (!recoveryCache.CreateNoteAttachExportPath(RecoveryDataEnum.NoteAttach, isInNote))
            {
                return false;
            }
            foreach (var attachment in noteAttachList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string fileName = RecoveryHelp.CorrectFileName(attachment.FileName);
                // The extension is taken from the raw file name, while the base name comes from
                // the corrected one; if no base name is found, the corrected full name is used.
                string oriFileName = Tools.TryGetFileNameWithoutExtension(fileName);
                if (string.IsNullOrEmpty(oriFileName))
                {
                    oriFileName = fileName;
                }
                string extenName = Tools.TryGetExtension(attachment.FileName);

                 
                string filePath = recoveryCache.CommonSaveFilePath(oriFileName, extenName, true);
                int result = Tools.TryCopyFile(attachment.BackUpFilePath, filePath);
                if (result != 0)
                {
                    // Sets IsSkip as the note loop does, so a caller can see that the run was
                    // stopped.
                    if (result == -39)
                    {
                        IsSkip = true;
                        OnDiskSpaceException();
                        break;
                    }
                }
            }
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
