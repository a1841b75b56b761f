using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SqliteDAO.DeviceData;
using SqliteDAO.Model;

using ToolsBag.Tool;

using SysLog = ToolsBag.SysLog;
using BackupTools = ToolsBag.BackupTools;

namespace RecoveryBLL.RecoveryData.Message
{
    /// <summary>
    /// 短信恢复类
    /// </summary>
    public class MessageDeviceRecovery : RecoveryDeviceBase
    {
        #region variable

        /// <summary>
        /// Source of every chat list and of the working database state; each public method checks
        /// it for null first and stops there.
        /// </summary>
        SMSDataDAL _dataDal;

        /// <summary>
        /// Local source backup folder. It stays empty with the one-argument constructor, and
        /// MergeInsertDataToDataBase then returns false at its path check.
        /// </summary>
        string _sourceBackupPath = "";

        /// <summary>
        /// Folder of the backup being written to. When it is empty, InsertDeletedDataToDataBase
        /// returns false and neither index-update routine touches anything.
        /// </summary>
        string _currentBackupPath = "";

        #endregion

        #region constructor

        /// <summary>
        /// 初始化短信恢复类，这里用于设备端的数据恢复，没有读取现在备份的数据库的方法
        /// </summary>
        /// <param name="dataDal">短信恢复操作类</param>
        public MessageDeviceRecovery(SMSDataDAL dataDal)
        {
            // Only the DAL is set and both paths stay empty, so the merge and insert methods stop
            // at their path checks; the three Get methods still work.
            this._dataDal = dataDal;
        }

        /// <summary>
        /// 初始化短信恢复类
        /// </summary>
        /// <param name="dataDal">短信恢复操作类</param>
        /// <param name="sourceBackupPath">本地短信源备份路径，非托管路径</param>
        /// <param name="currentBackupPath">iOS设备端的源备份路径</param>
        public MessageDeviceRecovery(SMSDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            this._dataDal = dataDal;
            this._sourceBackupPath = sourceBackupPath;
            this._currentBackupPath = currentBackupPath;
        }
        #endregion

        #region public Method



        /// <summary>
        /// 获取待恢复到设备端或者已经恢复到设备端的数据根据条件判断，用于恢复到设备端的操作
        /// </summary>
        /// <returns>恢复到设备端的有效数据，不包括已经删除的</returns>
        public List<SMSChatModel> GetRecoverDeviceData()
        {
            // A missing DAL gives null here, not an empty list, so callers must check for null
            // before using Count.
            if (this._dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("SMSDataDataDAL is null.");
                return null;
            }

            // The result is built only from AddSMSItemList. If that list is null, an empty list is
            // returned.
            List<SMSChatModel> li_smsChatData = new List<SMSChatModel>();
            if (this._dataDal.AddSMSItemList != null)
            {
                // Selected chats that are not flagged as deleted go in first, in list order.
                List<SMSChatModel> li_NormalData = this._dataDal.AddSMSItemList.FindAll(n => n.IsSelected != false && !n.IsDeleteData);
                if (li_NormalData != null)
                {
                    foreach (var item in li_NormalData)
                    {
                        li_smsChatData.Add(item);
                    }
                }

                // Deleted chats go in next if at least one of their messages is not flagged
                // deleted. For example, with 3 messages of which 1 is deleted, 1 != 3 and the chat
                // is kept here; with all 3 deleted, 3 == 3 and the chat goes to
                // GetRecoverDeletedDeviceData instead.
                List<SMSChatModel> li_Deleted = this._dataDal.AddSMSItemList.FindAll(n => n.IsSelected != false && n.IsDeleteData 
                    && n.MsgModelList.FindAll(m=>m.IsDeleteData).Count != n.MsgModelList.Count);
                if (li_Deleted != null)
                {
                    foreach (var item in li_Deleted)
                    {
                        //这里的是把除全部被删的数据添加到将要恢复的数据
                        li_smsChatData.Add(item);
                    }
                }
            }
            return li_smsChatData;
        }

        /// <summary>
        /// 获取所有删除数据
        /// </summary>
        /// <returns></returns>
        public List<SMSChatModel> GetRecoverDeletedDeviceData()
        {
            if (this._dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("SMSDataDataDAL is null.");
                return null;
            }

            // Uses the opposite message test from GetRecoverDeviceData, so each selected chat in
            // AddSMSItemList ends up in exactly one of the two results.
            List<SMSChatModel> li_smsChatData = new List<SMSChatModel>();
            if (this._dataDal.AddSMSItemList != null)
            {
                // A deleted chat counts as wholly deleted when its deleted-message count equals
                // its total. A chat with an empty message list gives 0 == 0 and is also selected
                // here.
                List<SMSChatModel> li_Deleted = this._dataDal.AddSMSItemList.FindAll(n => n.IsSelected != false && n.IsDeleteData
                    && n.MsgModelList.FindAll(m => m.IsDeleteData).Count == n.MsgModelList.Count);
                if (li_Deleted != null)
                {
                    foreach (var item in li_Deleted)
                    {
                        li_smsChatData.Add(item);
                    }
                }
            }
            return li_smsChatData;
        }

        /// <summary>
        /// get current device all need recover delete datas
        /// </summary>
        /// <returns></returns>
        public List<SMSChatModel> GetCurrentDeletedData()
        {
            // Reads SMSItemList, not AddSMSItemList. It keeps every selected deleted chat without
            // looking at per-message flags.
            if (this._dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("SMSDataDataDAL is null.");
                return null;
            }
            // Starts as null, so a null SMSItemList gives null rather than an empty list.
            List<SMSChatModel> li_smsChatData = null;
            if (this._dataDal.SMSItemList != null)
            {
                li_smsChatData = this._dataDal.SMSItemList.FindAll(n => n.IsSelected != false && n.IsDeleteData);
            }
            return li_smsChatData;
        }

        /// <summary>
        /// 合并插入数据到备份数据库
        /// </summary>
        /// <returns>成功返回true</returns>
        public override bool MergeInsertDataToDataBase()
        {
            #region 获取备份信息

            if (this._dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("SMSDataDAL is null.");
                return false;
            }
            // This path needs both folders, because it writes into the target backup and also
            // refreshes the source backup's index.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // Both the backup's iOS version and the device's iOS version come from this shared
            // instance. They decide the source layout here and the attachment route below.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            bool isGetInfo = false;
            // For an iCloud9 backup, the DAL does not read the source backup; only its source
            // version is set, and the step counts as successful.
            if (!info.IsiCloud9Backup)
            {
                isGetInfo = this._dataDal.GetSourceBackupInfo(info.BackupiOSVersion, this._sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = info.BackupiOSVersion;
                isGetInfo = true;
            }
            if (!isGetInfo)
            {
                SysLog.LogMessager.WriteInfo("Get source backup info failed.");
                return false;
            }
            #endregion

            #region 插入数据
            //插入 SMS 数据
            try
            {
                // Normal and partly deleted chats are inserted first, then wholly deleted chats
                // through a separate DAL call. An exception in either one skips the rest of the
                // merge.
                List<SMSChatModel> li_recoverData = GetRecoverDeviceData();
                if (li_recoverData != null && li_recoverData.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("----Step----:Merge SMSData start");
                    this._dataDal.InsertRecoverData(li_recoverData);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge SMSData finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery SMS is null.");
                }
                // Runs even when the first list was empty. Each of the two inserts is skipped,
                // with a log entry, when its list is empty.
                List<SMSChatModel> li_recoverDeleteData = GetRecoverDeletedDeviceData();
                if (li_recoverDeleteData != null && li_recoverDeleteData.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("----Step----:Merge SMSData delete data start");
                    this._dataDal.InsertRecovertDeletedData(li_recoverDeleteData);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge SMSData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete SMS is null.");
                }
            }
            catch (Exception ex)
            {
                // A failed insert returns false, before attachment transfer and the index update.
                SysLog.LogMessager.WriteInfo("Insert SMSData Failed. Message:" + ex.ToString());
                return false;
            }

            // The four branches cover every pairing of backup major version and device major
            // version against 10. For example, a backup on 9 and a device on 11 take the third
            // branch, TransferAttachmentLowToHight. A branch copies files only when the DAL
            // gathered attachment paths during the inserts.
            if (info.BackupiOSVersion.Major < 10 && info.IOSVersion.Major < 10)
            {
                if (_dataDal.attachmentFiles.Count > 0)
                {
                    TransferAttachmentFiles();
                }
            }
            else if (info.BackupiOSVersion.Major >= 10 && info.IOSVersion.Major < 10)
            {
                if (_dataDal.attachmentFiles.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (info.BackupiOSVersion.Major < 10 && info.IOSVersion.Major >= 10)
            {
                if (_dataDal.attachmentFiles.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (info.BackupiOSVersion.Major >= 10 && info.IOSVersion.Major >= 10 )
            {
                if (_dataDal.attachmentFiles.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }

            // The transfer routines return nothing, so the merge result is the index-update result
            // alone.
            return UpdateManifest();

            #endregion
        }
        /// <summary>
        /// Update manifest
        /// </summary>
        private bool UpdateManifest()
        {
            // Runs in three steps: it copies the working database into the target backup,
            // refreshes the index entries of the SMS and contact databases in the source backup,
            // and then does the same in the target backup. The target layout follows
            // _dataDal.isOverTenVersion, while the source layout follows the backup's iOS major
            // version.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            //Update Manifest.db(10.0) or Manifest.mbdb(9.3)
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string targetDbPath = "";
                    string targetDbFolderPath = "";
                    if (_dataDal.isOverTenVersion)
                    {
                        // For a key such as "ab12cd", the file lives at <current>/ab/ab12cd.
                        string strPre = _dataDal.dbKeyName.Substring(0, 2);
                        targetDbFolderPath = System.IO.Path.Combine(_currentBackupPath, strPre);
                        targetDbPath = System.IO.Path.Combine(targetDbFolderPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        targetDbFolderPath = _currentBackupPath;
                        targetDbPath = System.IO.Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }

                    // The working database replaces the target copy only when it exists and the
                    // old target file could be deleted. In either case, the index entries below
                    // are still recomputed from whatever file is in place.
                    if (System.IO.File.Exists(_dataDal.dbPath))
                    {
                        FileInfo dbFileInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(targetDbPath))
                        {
                            dbFileInfo.CopyTo(targetDbPath);
                        }
                    }

                    // The source folder is worked out separately, because the source backup's
                    // layout can differ from the target's.
                    string sourceDbFolderPath = "";
                    //Update sourceBackup
                    //如果源备份10.0以上版本
                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        string strPre = _dataDal.dbKeyName.Substring(0, 2);
                        sourceDbFolderPath = System.IO.Path.Combine(_sourceBackupPath, strPre);
                    }
                    else
                    {
                        sourceDbFolderPath = this._sourceBackupPath;
                    }
                    // Both source database files pass through CheckDBIsOpen before their size and
                    // digest are recomputed.
                    CheckDBIsOpen(Path.Combine(sourceDbFolderPath, _dataDal.dbKeyName));
                    // The contact database path is built by the shared helper, with a flag that
                    // tells it whether the backup uses the 10+ subfolder layout.
                    CheckDBIsOpen(AbstractData.GetBackupFilePath(_sourceBackupPath, _dataDal.smsContactDBKeyName, info.BackupiOSVersion.Major >= 10));
                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        long smsDbSize;
                        byte[] smsDbDigest;
                        // UpdateManifestDBFile returns the file's size and digest through its out
                        // parameters. UpdateManifestDB then stores them in the source backup's
                        // index under the database key.
                        UpdateManifestDBFile(sourceDbFolderPath, _dataDal.dbKeyName, out smsDbSize, out smsDbDigest);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, smsDbSize, smsDbDigest);

                        long contactDbSize;
                        byte[] contactDbDigest;
                        // The contact database has its own two-character subfolder taken from its
                        // key, so it may sit in a different folder from the SMS database.
                        string contactKeyPrefix = _dataDal.smsContactDBKeyName.Substring(0, 2);
                        string smsContactPath = System.IO.Path.Combine(_sourceBackupPath, contactKeyPrefix);
                        UpdateManifestDBFile(smsContactPath, _dataDal.smsContactDBKeyName, out contactDbSize, out contactDbDigest);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.smsContactDBKeyName, contactDbSize, contactDbDigest);
                    }
                    else
                    {
                        // Below 10, both records are refreshed from the backup root, since
                        // sourceDbFolderPath is the root in this case.
                        UpdateTargetBackupItemMBDBFile(sourceDbFolderPath, _dataDal.dbKeyName);
                        UpdateTargetBackupItemMBDBFile(sourceDbFolderPath, _dataDal.smsContactDBKeyName);
                    }

                    //Update targetBackup
                    if (_dataDal.isOverTenVersion)
                    {
                        // The target pass mirrors the source pass, but it follows
                        // isOverTenVersion, the same flag that chose targetDbFolderPath above.
                        long smsDbSize;
                        byte[] smsDbDigest;
                        UpdateManifestDBFile(targetDbFolderPath, _dataDal.dbKeyName, out smsDbSize, out smsDbDigest);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, smsDbSize, smsDbDigest);

                        long contactDbSize;
                        byte[] contactDbDigest;
                        string contactKeyPrefix = _dataDal.smsContactDBKeyName.Substring(0, 2);
                        string smsContactPath = System.IO.Path.Combine(_currentBackupPath, contactKeyPrefix);
                        UpdateManifestDBFile(smsContactPath, _dataDal.smsContactDBKeyName, out contactDbSize, out contactDbDigest);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.smsContactDBKeyName, contactDbSize, contactDbDigest);
                    }
                    else
                    {
                        // Below 10, the target's two records are refreshed in its root folder.
                        UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _dataDal.dbKeyName);
                        UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _dataDal.smsContactDBKeyName);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in either backup's update ends up here. The remaining steps are
                // skipped, and the caller returns false.
                SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 插入删除数据到备份数据库
        /// </summary>
        /// <returns>成功返回true</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            #region 获取备份信息
            if (this._dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("SMSDataDAL is null.");
                return false;
            }
            // Only the target folder is required. The source folder is passed to
            // GetSourceBackupInfo below as it is, even when empty.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            InfoHelpSingle info = InfoHelpSingle.CreateInstence();

            // Unlike the merge, this always reads source backup info and has no iCloud9 branch.
            if (!this._dataDal.GetSourceBackupInfo(info.BackupiOSVersion, this._sourceBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Get source backup info failed.");
                return false;
            }
            #endregion

            #region 插入数据
            //插入 SMS 数据
            try
            {
                // Takes deleted chats from SMSItemList, so the list that AddSMSItemList feeds into
                // the merge is not used here.
                List<SMSChatModel> li_recoverData = GetCurrentDeletedData();
                if (li_recoverData != null && li_recoverData.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("----Step----:Insert SMSData delete data start");
                    this._dataDal.InsertRecovertDeletedData(li_recoverData);
                    SysLog.LogMessager.WriteInfo("----Step----:Insert SMSData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete SMS is null.");
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Insert SMSData Failed. Message:" + ex.ToString());
                return false;
            }
            // Attachments are not transferred on this path. UpdateTargetManifest returns nothing
            // and has no catch, so this method returns true once it finishes, and any exception it
            // raises leaves this method.
            UpdateTargetManifest();

            #endregion

            return true;
        }
        /// <summary>
        /// 更新目的备份的信息
        /// </summary>
        private void UpdateTargetManifest()
        {
            // Does the target half of UpdateManifest only: it copies the working database in and
            // refreshes the SMS and contact index entries. The source backup is not touched and
            // CheckDBIsOpen is not called.
            if (!string.IsNullOrEmpty(_currentBackupPath))
            {
                //更新当前备份的Manifest.db文件
                string targetDbPath = "";
                string targetDbFolderPath = "";
                if (_dataDal.isOverTenVersion)
                {
                    string strPre = _dataDal.dbKeyName.Substring(0, 2);
                    targetDbFolderPath = System.IO.Path.Combine(_currentBackupPath, strPre);
                    // This gives the same path as targetDbFolderPath combined with the key.
                    targetDbPath = System.IO.Path.Combine(System.IO.Path.Combine(_currentBackupPath, strPre), _dataDal.dbKeyName);
                }
                else
                {
                    targetDbFolderPath = _currentBackupPath;
                    targetDbPath = System.IO.Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                }


                // Same replacement rule as in UpdateManifest: the file is copied only if the old
                // target file could be deleted first.
                if (System.IO.File.Exists(_dataDal.dbPath))
                {
                    FileInfo dbFileInfo = new FileInfo(_dataDal.dbPath);
                    if (Tools.TryDeleteFile(targetDbPath))
                    {
                        dbFileInfo.CopyTo(targetDbPath);
                    }
                }

                //Update targetBackup
                if (_dataDal.isOverTenVersion)
                {
                    // With the 10+ layout, each database's size and digest are recomputed from its
                    // subfolder and written into the target index.
                    long smsDbSize;
                    byte[] smsDbDigest;
                    UpdateManifestDBFile(targetDbFolderPath, _dataDal.dbKeyName, out smsDbSize, out smsDbDigest);
                    _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, smsDbSize, smsDbDigest);

                    long contactDbSize;
                    byte[] contactDbDigest;
                    string contactKeyPrefix = _dataDal.smsContactDBKeyName.Substring(0, 2);
                    string smsContactPath = System.IO.Path.Combine(_currentBackupPath, contactKeyPrefix);
                    UpdateManifestDBFile(smsContactPath, _dataDal.smsContactDBKeyName, out contactDbSize, out contactDbDigest);
                    _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.smsContactDBKeyName, contactDbSize, contactDbDigest);
                }
                else
                {
                    // Below 10, both records are refreshed in the target root.
                    UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _dataDal.dbKeyName);
                    UpdateTargetBackupItemMBDBFile(targetDbFolderPath, _dataDal.smsContactDBKeyName);
                }
            }
        }

        #endregion

        #region 各类中附件拷贝

        /// <summary>
        /// 低版本到低版本
        /// </summary>
        private void TransferAttachmentFiles()
        {
            // Handles a below-10 source and a below-10 target. Both indexes are read as MBDB
            // record lists, files are copied root to root by key, and the target index is
            // rewritten only if at least one new target key was found.
            List<string> li_attachmentFiles = _dataDal.attachmentFiles;

            SysLog.LogMessager.WriteInfo("-----Step-----:Merge Message copy attachement files");
            // Collects the keys of records whose target file did not exist yet.
            var li_copiedKeys = new List<string>();
            if (li_attachmentFiles == null || li_attachmentFiles.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            // If either index cannot be read (null), nothing is copied and the target index is
            // left as it is.
            List<BackupTools.MBFileRecord> backupList = BackupTools.mbdb.ReadMBDB(_sourceBackupPath);
            //读取当前备份的MBDB文件对象
            List<BackupTools.MBFileRecord> targetList = BackupTools.mbdb.ReadMBDB(_currentBackupPath);

            //在备份的MBDB文件中找到附件相关的条目
            if (backupList != null && targetList != null)
            {
                var li_relativePath = new List<string>();
                // Each attachment path loses its first two characters before matching; an entry
                // like "~/Library/SMS/x.jpg" becomes "Library/SMS/x.jpg". GetUniquePath adds the
                // trimmed path to li_relativePath.
                foreach (var item in li_attachmentFiles)
                {
                    GetUniquePath(li_relativePath, item.Substring(2), false);
                }

                // Paths are handled in sorted order.
                foreach (var item in li_relativePath.OrderBy(p => p).ToList())
                {
                    // A source record matches only in MediaDomain and only when its Path equals
                    // the trimmed path exactly.
                    var lst_sourceRecord = backupList.FindAll(p => p.Domain == "MediaDomain" && item == p.Path);
                    if (lst_sourceRecord != null)
                    {
                        foreach (var mbFileRecord in lst_sourceRecord)
                        {
                            if (mbFileRecord != null)
                            {
                                string sourceFilePath = System.IO.Path.Combine(_sourceBackupPath, mbFileRecord.key);
                                string targetFilePath = System.IO.Path.Combine(_currentBackupPath, mbFileRecord.key);
                                // Records whose target file already exists are skipped completely.
                                // They add no key and no index entry.
                                if(!System.IO.File.Exists(targetFilePath))
                                {
                                    // li_copiedKeys only decides whether the index gets
                                    // rewritten at all. It holds each key once.
                                    if (!li_copiedKeys.Contains(mbFileRecord.key))
                                    {
                                        li_copiedKeys.Add(mbFileRecord.key);
                                    }
                                    // The record joins the target index unless the target already
                                    // lists the same Path and Domain.
                                    if (targetList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                    {
                                        targetList.Add(mbFileRecord);
                                    }

                                    //防止系统关闭文件导致的copy失败
                                    try
                                    {
                                        // Only IOException is caught and logged, and the loop then
                                        // moves on to the next record. Any other exception leaves
                                        // the method before the index is written.
                                        if (System.IO.File.Exists(sourceFilePath))
                                        {
                                            System.IO.File.Copy(sourceFilePath, targetFilePath);
                                        }
                                    }
                                    catch (IOException ex)
                                    {
                                        SysLog.LogMessager.WriteInfo("copy message attachment fail:" + ex.StackTrace.ToString() + ex.Message);
                                    }

                                    
                                }
                            }
                        }
                    }
                }

                if (li_copiedKeys.Count > 0)
                {
                    // Every MediaDomain record whose Path contains "SMS" is pulled out, sorted by
                    // Path, refreshed and appended back, so the target index ends with these
                    // records grouped in path order.
                    List<BackupTools.MBFileRecord> li_smsMediaRecords = targetList.FindAll(t => t.Domain == "MediaDomain" && t.Path.Contains("SMS")).OrderBy(s => s.Path).ToList();
                    
                    for (int i = 0; i < li_smsMediaRecords.Count; i++)
                    {
                        targetList.Remove(li_smsMediaRecords[i]);
                    }

                    foreach (BackupTools.MBFileRecord item in li_smsMediaRecords)
                    {
                        var targetFilePath = System.IO.Path.Combine(_currentBackupPath, item.key);
                        if (System.IO.File.Exists(targetFilePath))
                        {
                            // UpdateMBDBContentFileInfo recomputes the record from the copied file
                            // and returns a hash, and DataHash takes the new value. A record whose
                            // file is missing is re-added unchanged.
                            var datahash = BackupTools.mbdb.UpdateMBDBContentFileInfo(targetFilePath, item);
                            if (item.DataHash != datahash)
                            {
                                item.DataHash = datahash;
                            }
                        }
                        // A record is re-added only if no record with its key is already in the
                        // list.
                        if (targetList.Find(t => t.key == item.key) == null)
                        {
                            targetList.Add(item);
                        }
                    }

                    // The whole updated list is written as the target backup's MBDB index.
                    WriteNewBackupItemMbdbFiles(targetList, _currentBackupPath);
                }
            }
        }

        /// <summary>
        /// 低版本到高版本
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            // Handles a source below 10 and a target at 10 or above. Source records come from the
            // MBDB file; target records come from the target's MediaDomain entries. Files move
            // from the source root into the target's key subfolder, and new records are inserted
            // into the target index once for each path.
            List<string> li_attachmentFiles = _dataDal.attachmentFiles;

            SysLog.LogMessager.WriteInfo("-----Step-----:Merge Message copy attachement files");
            if (li_attachmentFiles == null || li_attachmentFiles.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<BackupTools.MBFileRecord> li_sourceMbdbData = null;
            List<BackupTools.MBFileRecord> li_targetMbdbData = null;
            try
            {
                SysLog.LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                li_sourceMbdbData = BackupTools.mbdb.ReadMBDB(_sourceBackupPath);
                // A read failure on either side is logged and stops the transfer before any file
                // is copied.
                li_targetMbdbData = _dataDal.CreateManifestMBDBObject(this._currentBackupPath, "MediaDomain");
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }
            // Holds the records waiting for the next InsertManifestDB call.
            var li_addRecord = new List<BackupTools.MBFileRecord>();

            if (li_sourceMbdbData == null)
            {
                SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            // An empty source index leaves nothing to match, so the method returns.
            if (li_sourceMbdbData.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }

            //在备份的MBDB文件中找到附件相关的条目
            var li_relativePath = new List<string>();
            try
            {
                foreach (var item in li_attachmentFiles)
                {
                    // In this routine an exception while trimming or collecting paths is caught,
                    // and the method returns before copying anything.
                    GetUniquePath(li_relativePath, item.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            foreach (var item in li_relativePath.OrderBy(p => p).ToList())
            {
                var lst_sourceRecord = li_sourceMbdbData.FindAll(p => item == p.Path && p.Domain == "MediaDomain");
                if (lst_sourceRecord != null && lst_sourceRecord.Count != 0)
                {
                    foreach (var mbFileRecord in lst_sourceRecord)
                    {
                        if (mbFileRecord != null)
                        {
                            string sourceFilePath = Path.Combine(this._sourceBackupPath, mbFileRecord.key);
                            // For a key "ab12cd", the target becomes <current>/ab/ab12cd, while
                            // the source stays <source>/ab12cd.
                            string targetPre = mbFileRecord.key.Substring(0, 2);
                            string targetPath = Path.Combine(Path.Combine(this._currentBackupPath, targetPre), mbFileRecord.key);

                            if (!File.Exists(targetPath))
                            {
                                // A record waits for insertion only if the target lacks its Path
                                // and Domain and no waiting record has the same key. This happens
                                // before the copy is tried.
                                if (li_targetMbdbData.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null
                                    && li_addRecord.Find(r => r.key == mbFileRecord.key) == null)
                                {
                                    li_addRecord.Add(mbFileRecord);
                                }

                                // A nonzero result means the copy failed. A result of -39 ends the
                                // loop over this path's records; other failures go on to the next
                                // record. In both cases the insert below still runs for the
                                // records gathered so far.
                                int nResult = Tools.TryCopyFile(sourceFilePath, targetPath);
                                if (nResult != 0)
                                {
                                    if (nResult == -39)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // Each path's records are inserted once; the list is emptied after a
                        // successful insert.
                        _dataDal.InsertManifestDB(_currentBackupPath, li_addRecord);
                        li_addRecord.Clear();
                    }
                    catch (Exception ex)
                    {
                        // If the insert fails, li_addRecord is not cleared, so its records go
                        // along with the next path's insert.
                        SysLog.LogMessager.WriteInfo("Transfer Message attachment failed.Message:" + ex.ToString());
                    }
                }
            }
        }
        
        /// <summary>
        /// 高版本到低版本
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            // Handles a source at 10 or above and a target below 10. The target index is read from
            // MBDB, source records come from the source's MediaDomain entries, files move from
            // source subfolders to the target root, and the whole target MBDB is rewritten at the
            // end.
            List<string> li_attachmentFiles = _dataDal.attachmentFiles;

            SysLog.LogMessager.WriteInfo("-----Step-----:Merge Message copy attachement files");
            if (li_attachmentFiles == null || li_attachmentFiles.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<BackupTools.MBFileRecord> li_targetMbdbData = null;
            List<BackupTools.MBFileRecord> li_sourceMbdbData = null;

            SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // The target index is read first; if it is null, the method ends before the attachment
            // paths are looked at.
            li_targetMbdbData = BackupTools.mbdb.ReadMBDB(_currentBackupPath);
            if (li_targetMbdbData == null)
            {
                SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            //在备份的MBDB文件中找到附件相关的条目
            var li_relativePath = new List<string>();
            try
            {
                foreach (var item in li_attachmentFiles)
                {
                    GetUniquePath(li_relativePath, item.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            // A null source record list ends the method without a log entry.
            li_sourceMbdbData = _dataDal.CreateManifestMBDBObject(this._sourceBackupPath, "MediaDomain");
            if (li_sourceMbdbData == null)
            {
                return;
            }
            if (li_sourceMbdbData.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            if (li_sourceMbdbData != null && li_sourceMbdbData.Count > 0)
            {
                // Unlike the other routines, this one handles paths in the order GetUniquePath
                // produced them, not sorted.
                foreach (var item in li_relativePath)
                {
                    var lst_sourceRecord = li_sourceMbdbData.FindAll(p => item == p.Path && p.Domain == "MediaDomain");
                    if (lst_sourceRecord == null || lst_sourceRecord.Count == 0)
                    {
                        continue;
                    }
                    foreach (var mbFileRecord in lst_sourceRecord)
                    {
                        if (mbFileRecord != null)
                        {
                            // The source file is read from the key's two-character subfolder, and
                            // the target file is written to the root.
                            string sourceFilePath = System.IO.Path.Combine(Path.Combine(_sourceBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                            string targetFilePath = System.IO.Path.Combine(_currentBackupPath, mbFileRecord.key);

                            if (!File.Exists(targetFilePath))
                            {
                                // The record joins the target list before the copy. A -39 result
                                // ends this path's record loop; other copy failures are passed
                                // over.
                                if (li_targetMbdbData.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                {
                                    li_targetMbdbData.Add(mbFileRecord);
                                }
                                int nResult = Tools.TryCopyFile(sourceFilePath, targetFilePath);
                                if (nResult != 0)
                                {
                                    if (nResult == -39)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This regrouping runs even when nothing new was copied, so the target MBDB is always
            // rewritten with its SMS media records sorted by Path and placed at the end.
            var li_smsMediaRecords = li_targetMbdbData.FindAll(t => t.Domain == "MediaDomain" && t.Path.Contains("SMS")).OrderBy(s => s.Path).ToList();

            for (int i = 0; i < li_smsMediaRecords.Count; i++)
            {
                li_targetMbdbData.Remove(li_smsMediaRecords[i]);
            }

            // A failure while recomputing hashes is logged and returns before the write, so the
            // target MBDB file keeps its earlier contents.
            try
            {
                foreach (BackupTools.MBFileRecord item in li_smsMediaRecords)
                {
                    var targetFilePath = System.IO.Path.Combine(_currentBackupPath, item.key);
                    if (System.IO.File.Exists(targetFilePath))
                    {
                        var datahash = BackupTools.mbdb.UpdateMBDBContentFileInfo(targetFilePath, item);
                        if (item.DataHash != datahash)
                        {
                            item.DataHash = datahash;
                        }
                    }
                    if (li_targetMbdbData.Find(t => t.key == item.key) == null)
                    {
                        li_targetMbdbData.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Transfer Message attachment failed.Message:" + ex.ToString());
                return;
            }

            // Writes the full list back, including records carried over unchanged.
            WriteNewBackupItemMbdbFiles(li_targetMbdbData, _currentBackupPath);
        }

        /// <summary>
        /// 高版本到高版本
        /// </summary>
        private void TransferAttachmentHightToHight()
        {
            // Handles a source and a target both at 10 or above. Both sides are read as
            // MediaDomain records, files move between matching key subfolders, and all new records
            // go into the target index in one insert at the end.
            List<string> li_attachmentFiles = _dataDal.attachmentFiles;

            SysLog.LogMessager.WriteInfo("-----Step-----:Merge Message copy attachement files");
            if (li_attachmentFiles == null || li_attachmentFiles.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }

            List<BackupTools.MBFileRecord> li_targetMbdbData = null;
            List<BackupTools.MBFileRecord> li_sourceMbdbData = null;

            SysLog.LogMessager.WriteInfo("Get targeBackup mbdb file.");

            // Target records are loaded first. If they are null, the method ends before the
            // attachment paths are looked at.
            li_targetMbdbData = _dataDal.CreateManifestMBDBObject(this._currentBackupPath,"MediaDomain");
            var li_addRecord = new List<BackupTools.MBFileRecord>();
            if (li_targetMbdbData == null)
            {
                SysLog.LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            //在备份的MBDB文件中找到附件相关的条目
            var li_relativePath = new List<string>();
            try
            {
                foreach (var item in li_attachmentFiles)
                {
                    GetUniquePath(li_relativePath, item.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }

            // Source records are loaded only after the paths are collected. A null or empty list
            // ends the method.
            li_sourceMbdbData = _dataDal.CreateManifestMBDBObject(this._sourceBackupPath,"MediaDomain");
            if (li_sourceMbdbData == null)
            {
                SysLog.LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (li_sourceMbdbData.Count == 0)
            {
                SysLog.LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            if (li_sourceMbdbData != null && li_sourceMbdbData.Count > 0)
            {
                foreach (var item in li_relativePath.OrderBy(p => p).ToList())
                {
                    var lst_sourceRecord = li_sourceMbdbData.FindAll(p => item == p.Path && p.Domain == "MediaDomain");
                    if (lst_sourceRecord != null && lst_sourceRecord.Count != 0)
                    {
                        foreach (var mbFileRecord in lst_sourceRecord)
                        {
                            if (mbFileRecord != null)
                            {
                                // Source and target paths both use the key's two-character
                                // subfolder, for example <source>/ab/ab12cd to
                                // <current>/ab/ab12cd.
                                string sourceFilePath = System.IO.Path.Combine(Path.Combine(_sourceBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                                string targetFilePath = System.IO.Path.Combine(Path.Combine(_currentBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                                if (!File.Exists(targetFilePath))
                                {
                                    // New records are checked only against the target's existing
                                    // Path and Domain. A -39 copy result ends this path's record
                                    // loop.
                                    if (li_targetMbdbData.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                    {
                                        li_addRecord.Add(mbFileRecord);
                                    }
                                    int nResult = Tools.TryCopyFile(sourceFilePath, targetFilePath);
                                    if (nResult != 0)
                                    {
                                        if (nResult == -39)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                // One insert covers every path, and it is skipped when nothing new was found. A
                // failure is only logged, and the copied files stay in place.
                if (li_addRecord.Count > 0)
                {
                    _dataDal.InsertManifestDB(_currentBackupPath, li_addRecord);
                }
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Transfer Message attachment failed.Message:" + ex.ToString());
            }
        }


        #endregion
    }
}
