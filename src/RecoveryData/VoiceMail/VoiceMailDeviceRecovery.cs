/*
 * Merges the voicemail items a user selected from a source iOS backup into a current backup, along
 * with the attachment files and backup index records they need. MergeInsertDataToDataBase is the
 * entry point and runs three stages in order. First it checks the data layer and both paths and
 * inserts the selected rows through the data layer. Second it copies attachment files, choosing
 * one of four transfer methods by comparing the source backup's and the device's iOS major
 * versions with 10. Third, UpdateManifest copies the rewritten database file into the current
 * backup and refreshes its size and hash entries in both backups' indexes. The stages share the
 * data layer's fields (attachment list, database path and key, layout flag), the InfoHelpSingle
 * version values and the two folder paths.
 */
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsBag.Tool;
using ToolsBag.BackupTools;
using ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.VoiceMail
{
    /// <summary>
    /// Below major version 10 a backup keeps its files flat, indexed by an mbdb file. From 10 on,
    /// each file sits in a subfolder named by the first two characters of its key and is listed in
    /// a manifest database. Each transfer method picks the layout for each side from these
    /// versions.
    /// </summary>
    public class VoiceMailDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// Supplies the selected items, the attachment path list, the database file path and key,
        /// and the index reads and writes. When it is null, each public method logs and returns
        /// null or false.
        /// </summary>
        private VoiceMailDataDAL _dataDal;
        /// <summary>
        /// Index records are only matched when their domain equals this value, so only voicemail
        /// files are copied or rewritten.
        /// </summary>
        private const string _voiceMailDomainName = "HomeDomain";

        /// <summary>
        /// Folder of the backup the data is read from; only the three-argument constructor sets it,
        /// and an empty value makes the merge return false.
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// Folder of the backup that receives the merged rows, attachment files and index records.
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="dataDal"></param>
        public VoiceMailDeviceRecovery(VoiceMailDataDAL dataDal)
        {
            // Both paths stay empty here, so MergeInsertDataToDataBase returns false at its path
            // check, but the two item queries still work.
            this._dataDal = dataDal;
        }

        /// <summary>
        /// Construct.
        /// </summary>
        /// <param name="dataDal"></param>
        /// <param name="sourceBackupPath"></param>
        /// <param name="currentBackupPath"></param>
        public VoiceMailDeviceRecovery(VoiceMailDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            this._dataDal = dataDal;
            this._sourceBackupPath = sourceBackupPath;
            this._currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// Get voicemail recovery data.
        /// </summary>
        /// <returns></returns>
        public List<int> GetRecoverDeviceData()
        {
            // A missing data layer gives null rather than an empty list; the merge tests for both
            // null and zero count.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            // Collects the RowId of every item that is selected and not flagged deleted; a null
            // item list yields an empty list. Example: items (RowId 3, selected), (5, selected,
            // deleted), (7, not selected) give [3].
            List<int> recoveryList = new List<int>();
            if (_dataDal.AddVoiceMailItems != null)
            {
                List<VoiceMailModel> recoveryVoiceMailList = _dataDal.AddVoiceMailItems.FindAll(p => p.IsSelected == true && p.IsDeleteData == false);
                if (recoveryVoiceMailList != null)
                {
                    foreach (VoiceMailModel voiceMail in recoveryVoiceMailList)
                    {
                        recoveryList.Add(voiceMail.RowId);
                    }
                }
            }
            return recoveryList;
        }

        /// <summary>
        /// Get voicemail recovery data.
        /// </summary>
        /// <returns></returns>
        public List<VoiceMailModel> GetRecoverDeletedDeviceData()
        {
            // Mirrors GetRecoverDeviceData but keeps selected items flagged deleted and returns
            // the whole models instead of their RowIds.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }
            List<VoiceMailModel> recoveryList = new List<VoiceMailModel>();
            if (_dataDal.AddVoiceMailItems != null)
            {
                // With the example items (3 selected, 5 selected and deleted, 7 unselected), only
                // the model with RowId 5 is returned.
                List<VoiceMailModel> recoveryVoiceMailList = _dataDal.AddVoiceMailItems.FindAll(p => p.IsSelected == true && p.IsDeleteData == true);
                if (recoveryVoiceMailList != null)
                {
                    foreach (VoiceMailModel voiceMail in recoveryVoiceMailList)
                    {
                        recoveryList.Add(voiceMail);
                    }
                }
            }
            return recoveryList;
        }

        /// <summary>
        /// Merge.
        /// </summary>
        /// <returns>判斷是否成功</returns>
        public override bool MergeInsertDataToDataBase()
        {
            // Returns false for a missing data layer or path, a failed insert, or a failed copy or
            // index update of the database.
            if (this._dataDal == null)
            {
                LogMessager.WriteInfo("VoiceMailDataDAL is null.");
                return false;
            }
            // Both folders are needed: the source for its version info and attachment files, the
            // current one as the destination of every write.
            if (string.IsNullOrEmpty(this._sourceBackupPath) || string.IsNullOrEmpty(this._currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            // Shared singleton whose BackupiOSVersion and IOSVersion drive the version branching
            // here and in UpdateManifest.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            //判断是否是iCloud9备份，是就不需要取版本号，已经赋值了
            if (!(info.IsiCloud9Backup))
            {
                // For other than IsiCloud9Backup backups the data layer reads the source backup's
                // info from its folder; otherwise the version already held in the singleton is
                // assigned directly as the source version.
                _dataDal.GetSourceBackupInfo(info.BackupiOSVersion, this._sourceBackupPath);
            }
            else
                this._dataDal._sourceVersion = info.BackupiOSVersion;

            // An insert failure is logged and returns false, before attachment copying and the
            // index update.
            try
            {
                #region Insert recovery data.

                // Only RowIds of selected, non-deleted items are passed, so deleted-flagged items
                // never reach this insert.
                List<int> recoveryList = GetRecoverDeviceData();
                if (recoveryList != null && recoveryList.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to voicemail count:" + recoveryList.Count);
                    LogMessager.WriteInfo("----Step----:Merge VoiceMailData start");
                    _dataDal.InsertRecoverData(recoveryList);
                    LogMessager.WriteInfo("----Step----:Merge VoiceMailData finished");
                }
                else
                {
                    // Having nothing selected is not a failure; the method still goes on to the
                    // attachment and index stages.
                    LogMessager.WriteInfo("Get recovery voicemail is null.");
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert voicemail data Failed. Message:" + ex.ToString());
                return false;
            }
            #region  拷贝附件到指定位置文件存放区域
            // BackupiOSVersion decides the source layout and IOSVersion the current one, and each
            // pair of majors meets exactly one branch. Example: backup 9.3 with device 11 goes to
            // TransferAttachmentLowToHight. A branch only runs when the attachment list has
            // entries. The transfer methods return nothing, so their failures are only logged and
            // never change the result.
            if (info.BackupiOSVersion.Major < 10 && info.IOSVersion.Major < 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferVoiceMailAttachement();
                }
            }
            else if (info.BackupiOSVersion.Major >= 10 && info.IOSVersion.Major < 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToLow();
                }
            }
            else if (info.BackupiOSVersion.Major < 10 && info.IOSVersion.Major >= 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentLowToHight();
                }
            }
            else if (info.BackupiOSVersion.Major >= 10 && info.IOSVersion.Major >= 10)
            {
                if (_dataDal.voiceMailAttaList.Count > 0)
                {
                    TransferAttachmentHightToHight();
                }
            }
            #endregion
            // Once the insert has succeeded, the merge result is whatever the index update
            // returns.
            return UpdateManifest();
        }

        /// <summary>
        /// 更新MBDB Which contains the metadata for files used in iOS backups.
        /// </summary>
        private bool UpdateManifest()
        {
            // Only BackupiOSVersion is read from the singleton here; the current backup's layout
            // comes from the data layer's isOverTenVersion flag instead.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            try
            {
                // With an empty current path nothing is copied or updated, and the method still
                // returns true.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string targetPath = "";
                    string currentPath = "";
                    // For the 10+ layout the database goes in the subfolder named by the key's
                    // first two characters. Example: key "ab1234" gives current/ab/ab1234. Both
                    // branches need dbKeyName to have at least two characters.
                    if (_dataDal.isOverTenVersion)
                    {
                        string keyFolderName = _dataDal.dbKeyName.Substring(0, 2);
                        currentPath = Path.Combine(_currentBackupPath, keyFolderName);
                        targetPath = Path.Combine(currentPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        currentPath = _currentBackupPath;
                        targetPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }

                    //拷贝最新更新的数据库文件到备份文件夹里
                    if (File.Exists(_dataDal.dbPath))
                    {
                        // The updated database is copied only when dbPath exists and the existing
                        // target file could be deleted; otherwise the target file is left as it
                        // was.
                        FileInfo finfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(targetPath))
                            finfo.CopyTo(targetPath);
                    }

                    string sourceDbFolder = "";
                    // The source folder is chosen by BackupiOSVersion, which can differ from the
                    // isOverTenVersion flag used for the current folder above.
                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        string keyFolderName = _dataDal.dbKeyName.Substring(0, 2);
                        sourceDbFolder = Path.Combine(_sourceBackupPath, keyFolderName);
                    }
                    else
                        sourceDbFolder = _sourceBackupPath;
                    // Runs CheckDBIsOpen on the source database file before either backup's index
                    // is touched.
                    CheckDBIsOpen(Path.Combine(sourceDbFolder, _dataDal.dbKeyName));
                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        // UpdateManifestDBFile reports the file's size and hash through the out
                        // values, and the data layer then writes them into the source backup's
                        // manifest under the database key.
                        long dbSize = 0;
                        byte[] dbHash = null;
                        //Update the source backup list manifest.db file.
                        UpdateManifestDBFile(sourceDbFolder, _dataDal.dbKeyName, out dbSize, out dbHash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, dbSize, dbHash);
                    }
                    else
                    {
                        // Below 10, the source mbdb record for the database key is refreshed
                        // instead.
                        UpdateTargetBackupItemMBDBFile(sourceDbFolder, _dataDal.dbKeyName);
                    }
                    // The same update runs for the current backup, against the folder that
                    // received the copied database file.
                    if (_dataDal.isOverTenVersion)
                    {
                        //Update the new backup manifest.db file
                        long dbSize = 0;
                        byte[] dbHash = null;
                        UpdateManifestDBFile(currentPath, _dataDal.dbKeyName, out dbSize, out dbHash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, dbSize, dbHash);
                    }
                    else
                    {
                        //Version 9
                        UpdateTargetBackupItemMBDBFile(currentPath, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and returns false.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                // Any failure in copying or in either index update is logged and returns false,
                // even if the current database file was already replaced.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 拷贝数据库标记为删除的数据附件
        /// </summary>
        private void TransferVoiceMailAttachement()
        {
            // Both sides use the flat layout here. Each entry starts with a two-character prefix
            // that Substring(2) removes before lookup; an entry shorter than two characters throws
            // and ends the transfer with only a log line.
            List<string> listAttach = _dataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferVoiceMailAttachement method.Merge VoiceMail copy attachement files");
            if (listAttach == null || listAttach.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get sourcebackup mbdb file.");
            //低版本转换低
            List<MBFileRecord> sourceMbdbList = mbdb.ReadMBDB(_sourceBackupPath);
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            List<MBFileRecord> targetMbdbList = mbdb.ReadMBDB(_currentBackupPath);
            if (sourceMbdbList == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (targetMbdbList == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            // GetUniquePath fills lstPath from the stripped attachment paths; the loop below
            // visits them in sorted order.
            List<string> lstPath = new List<string>();
            try
            {
                foreach (var attachPath in listAttach)
                {
                    // The path without its leading "~/", as the index records name it.
                    GetUniquePath(lstPath, attachPath.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            foreach (string item in lstPath.OrderBy(p => p).ToList())
            {
                // A record matches only when both its path equals the attachment path exactly and
                // its domain equals the voicemail domain; its key is the file name in either flat
                // folder.
                List<MBFileRecord> voiceFilerecords = sourceMbdbList.FindAll(p => item == p.Path && p.Domain == _voiceMailDomainName);
                if (voiceFilerecords != null && voiceFilerecords.Count != 0)
                {
                    foreach (MBFileRecord mbFileRecord in voiceFilerecords)
                    {
                        if (mbFileRecord != null)
                        {
                            string oldFilePath = Path.Combine(this._sourceBackupPath, mbFileRecord.key);
                            string newFilePath = Path.Combine(this._currentBackupPath, mbFileRecord.key);
                            // Files already present in the current backup are skipped entirely,
                            // and their records are not added.
                            if (!(File.Exists(newFilePath)))
                            {
                                int copyResult;
                                //process insert mbdb data
                                if (targetMbdbList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                {
                                    // The record is added before the copy runs, so it stays in the
                                    // target list even when the copy then fails.
                                    targetMbdbList.Add(mbFileRecord);
                                }
                                if ((copyResult = Tools.TryCopyFile(oldFilePath, newFilePath)) != 0)
                                {
                                    // A result of -39 ends the loop over this path's remaining
                                    // records; -37 and other nonzero results go on with the next
                                    // record.
                                    if (copyResult == -39)
                                    {//拷贝失败
                                        break;
                                    }
                                    else if (copyResult == -37)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #region 删除掉targetMbdbList已经存在但没有拷贝的记录
            // Every voicemail-domain record whose path contains "Voicemail" is taken out and
            // re-added below, so these records move to the end of the list in path order with
            // refreshed hashes.
            List<MBFileRecord> voiceMailRecords = targetMbdbList.FindAll(t =>t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();
            for (int i = 0; i < voiceMailRecords.Count; i++)
            {
                targetMbdbList.Remove(voiceMailRecords[i]);
            }
            #endregion

            //更新附件更改前与更改后的路径
            try
            {
                foreach (var item in voiceMailRecords)
                {
                    string targetFilePath = Path.Combine(this._currentBackupPath, item.key);
                    if (File.Exists(targetFilePath))
                    {
                        // For each record whose file exists in the current backup,
                        // UpdateMBDBContentFileInfo gives a hash that replaces the record's
                        // DataHash when it differs.
                        string dataHash = mbdb.UpdateMBDBContentFileInfo(targetFilePath, item);
                        if (item.DataHash != dataHash)
                        {
                            item.DataHash = dataHash;
                        }
                    }
                    // A record is re-added only if no record with its key remains. If an exception
                    // stops the loop, it is logged and the list is still written with the records
                    // re-added so far.
                    if (targetMbdbList.Find(t => t.key == item.key) == null)
                    {
                        targetMbdbList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer voiceMail attachment failed.Message:" + ex.ToString());
            }
            // The whole target list is written as the current backup's mbdb, even when no file was
            // copied.
            WriteNewBackupItemMbdbFiles(targetMbdbList, _currentBackupPath);
        }

        /// <summary>
        /// 低版本转换高版本
        /// </summary>
        private void TransferAttachmentLowToHight()
        {
            List<string> listAttach = _dataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentLowToHight method.Merge voiceMail copy attachement files");
            if (listAttach == null || listAttach.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            // New records for the current manifest gather in appendMbfileList and are inserted
            // through the data layer rather than written to an mbdb file.
            List<MBFileRecord> sourceMbdbList = null;
            List<MBFileRecord> targetMbfileList = null;
            List<MBFileRecord> appendMbfileList = new List<MBFileRecord>();

            //获取mbdb存储对象
            try
            {
                //获取源备份对应的MBFILERecord文件
                LogMessager.WriteInfo("Get sourcebackup mbdb file.");
                // The source is read from its mbdb file, while the current records come from its
                // manifest through the data layer, filtered to the voicemail domain. An exception
                // in either read ends the transfer.
                sourceMbdbList = mbdb.ReadMBDB(_sourceBackupPath);
                //获取目的备份对应的MBFILERecord文件
                targetMbfileList = this._dataDal.CreateManifestMBDBObject(_currentBackupPath, _voiceMailDomainName);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get MBFileRecord object exception." + ex.Message);
                return;
            }
            if (sourceMbdbList == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            // An empty source record list ends the transfer before any path is looked up.
            if (sourceMbdbList.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            List<string> lstPath = new List<string>();
            try
            {
                foreach (var attachPath in listAttach)
                {
                    GetUniquePath(lstPath, attachPath.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            foreach (string item in lstPath.OrderBy(p => p).ToList())
            {
                List<MBFileRecord> voiceFileInfos = sourceMbdbList.FindAll(p => item == p.Path && p.Domain == _voiceMailDomainName);
                if (voiceFileInfos != null && voiceFileInfos.Count != 0)
                {
                    foreach (MBFileRecord mbFileRecord in voiceFileInfos)
                    {
                        if (mbFileRecord != null)
                        {
                            string oldFilePath = Path.Combine(this._sourceBackupPath, mbFileRecord.key);
                            // The target file goes in the two-character key subfolder. Example:
                            // key "ab1234" gives current/ab/ab1234.
                            string newFilePath = Path.Combine(Path.Combine(this._currentBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                            if (!(File.Exists(newFilePath)))
                            {
                                int copyResult;
                                //process insert mbdb data
                                if (targetMbfileList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                {
                                    // A record is queued only when the current manifest lacks its
                                    // path and domain and no queued record has its key, so
                                    // duplicates by key are skipped.
                                    if (appendMbfileList.Find(r => r.key == mbFileRecord.key) == null)
                                    {
                                        appendMbfileList.Add(mbFileRecord);
                                    }
                                }
                                if ((copyResult = Tools.TryCopyFile(oldFilePath, newFilePath)) != 0)
                                {
                                    // As in the flat transfer, -39 ends this path's record loop
                                    // and -37 or another nonzero result moves to the next record.
                                    if (copyResult == -39)
                                    {//拷贝失败
                                        break;
                                    }
                                    else if (copyResult == -37)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // This runs once for each matched path with the whole accumulated list, so
                        // earlier records are passed again. Example: paths A then B, each queuing
                        // one record, give calls with [A] and then [A, B]. A failure is logged and
                        // the next path still runs.
                        this._dataDal.InsertManifestDB(_currentBackupPath, appendMbfileList);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Transfer Voicemail attachment failed.Message:" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 高版本转换低版本
        /// </summary>
        private void TransferAttachmentHightToLow()
        {
            List<string> listAttach = _dataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToLow method.Merge Voicemail copy attachement files");
            if (listAttach == null || listAttach.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get targeBackup mbdb file.");
            // Here the current backup is flat and read from its mbdb file, while the source comes
            // from its manifest through the data layer.
            List<MBFileRecord> targetMbdbList = mbdb.ReadMBDB(_currentBackupPath);
            if (targetMbdbList == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }
            List<MBFileRecord> sourceMbdbList = null;
            List<string> lstPath = new List<string>();
            try
            {
                foreach (var attachPath in listAttach)
                {
                    GetUniquePath(lstPath, attachPath.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            // The source records are read only after the attachment paths are collected, so a bad
            // attachment entry ends the transfer before any manifest read.
            sourceMbdbList = this._dataDal.CreateManifestMBDBObject(_sourceBackupPath, _voiceMailDomainName);
            if (sourceMbdbList == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbdbList.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            if (sourceMbdbList != null && sourceMbdbList.Count > 0)
            {
                // Unlike the other transfers, paths are visited in the order GetUniquePath added
                // them, not sorted.
                foreach (string item in lstPath)
                {
                    List<MBFileRecord> voiceFileInfos = sourceMbdbList.FindAll(p => item == p.Path && p.Domain == _voiceMailDomainName);
                    if (voiceFileInfos != null && voiceFileInfos.Count != 0)
                    {
                        {
                            foreach (MBFileRecord mbFileRecord in voiceFileInfos)
                            {
                                if (mbFileRecord != null)
                                {
                                    // The source file sits in the two-character key subfolder and
                                    // the target file is flat under the current folder.
                                    string oldFilePath = Path.Combine(Path.Combine(this._sourceBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                                    string newFilePath = Path.Combine(this._currentBackupPath, mbFileRecord.key);
                                    if (!(File.Exists(newFilePath)))
                                    {
                                        int copyResult;
                                        //process insert mbdb data
                                        if (targetMbdbList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                        {
                                            targetMbdbList.Add(mbFileRecord);
                                        }
                                        if ((copyResult = Tools.TryCopyFile(oldFilePath, newFilePath)) != 0)
                                        {
                                            // -39 ends this path's record loop; -37 or another
                                            // nonzero result moves to the next record.
                                            if (copyResult == -39)
                                            {//拷贝失败
                                                break;
                                            }
                                            else if (copyResult == -37)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #region 删除掉targetMbdbList已经存在但没有拷贝的记录
            // Same refresh as in the flat transfer: voicemail records are taken out, their hashes
            // are updated from the copied files, and they are re-added by key.
            List<MBFileRecord> voiceMailRecords = targetMbdbList.FindAll(t => t.Domain == _voiceMailDomainName && t.Path.Contains("Voicemail")).OrderBy(s => s.Path).ToList();
            for (int i = 0; i < voiceMailRecords.Count; i++)
            {
                targetMbdbList.Remove(voiceMailRecords[i]);
            }
            #endregion
            //更新附件更改前与更改后的路径
            try
            {
                foreach (var item in voiceMailRecords)
                {
                    string targetFilePath = Path.Combine(this._currentBackupPath, item.key);
                    if (File.Exists(targetFilePath))
                    {
                        string dataHash = mbdb.UpdateMBDBContentFileInfo(targetFilePath, item);
                        if (item.DataHash != dataHash)
                        {
                            item.DataHash = dataHash;
                        }
                    }
                    if (targetMbdbList.Find(t => t.key == item.key) == null)
                    {
                        targetMbdbList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer Voicemail attachment failed.Message:" + ex.ToString());
            }
            // The rewritten list replaces the current backup's mbdb even when no file was copied.
            WriteNewBackupItemMbdbFiles(targetMbdbList, _currentBackupPath);
        }

        #region 高版本转换高版本
        private void TransferAttachmentHightToHight()
        {
            List<string> listAttach = _dataDal.voiceMailAttaList;
            LogMessager.WriteInfo("-----Step-----:TransferAttachmentHightToHight method.Merge Voicemail copy attachement files");
            if (listAttach == null || listAttach.Count == 0)
            {
                LogMessager.WriteInfo("----Error----:no attachement");
                return;
            }
            LogMessager.WriteInfo("Get targeBackup mbdb file.");

            // Both sides use the 10+ layout here, so records on each side come from their
            // manifests through the data layer and no mbdb file is read or written.
            List<MBFileRecord> targetMbdbList = _dataDal.CreateManifestMBDBObject(_currentBackupPath, _voiceMailDomainName);

            // Collects source records whose path and domain the current manifest lacks; unlike
            // appendMbfileList, nothing removes duplicate keys.
            List<MBFileRecord> modifyManifest = new List<MBFileRecord>();
            if (targetMbdbList == null)
            {
                LogMessager.WriteInfo("read target mbdb file failed.");
                return;
            }

            List<MBFileRecord> sourceMbdbList = null;
            List<string> lstPath = new List<string>();
            try
            {
                foreach (var attachPath in listAttach)
                {
                    GetUniquePath(lstPath, attachPath.Substring(2), false);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("get mbdb path exception." + ex.Message);
                return;
            }
            sourceMbdbList = _dataDal.CreateManifestMBDBObject(_sourceBackupPath, _voiceMailDomainName);

            if (sourceMbdbList == null)
            {
                LogMessager.WriteInfo("read source mbdb file failed.");
                return;
            }
            if (sourceMbdbList.Count == 0)
            {
                LogMessager.WriteInfo("Source mbfile count is zero.");
                return;
            }
            foreach (string item in lstPath.OrderBy(p => p).ToList())
            {
                List<MBFileRecord> voiceFileInfos = sourceMbdbList.FindAll(p => item == p.Path && p.Domain == _voiceMailDomainName);
                if (voiceFileInfos != null && voiceFileInfos.Count != 0)
                {
                    {
                        foreach (MBFileRecord mbFileRecord in voiceFileInfos)
                        {
                            if (mbFileRecord != null)
                            {
                                // Both files sit in the two-character key subfolder of their own
                                // backup.
                                string oldFilePath = Path.Combine(Path.Combine(this._sourceBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                                string newFilePath = Path.Combine(Path.Combine(this._currentBackupPath, mbFileRecord.key.Substring(0, 2)), mbFileRecord.key);
                                if (!(File.Exists(newFilePath)))
                                {
                                    if (targetMbdbList.Find(t => t.Path == mbFileRecord.Path && t.Domain == mbFileRecord.Domain) == null)
                                    {
                                        // The record is queued before the copy, so it is inserted
                                        // even if the copy fails.
                                        modifyManifest.Add(mbFileRecord);
                                    }
                                    int copyResult;

                                    if ((copyResult = Tools.TryCopyFile(oldFilePath, newFilePath)) != 0)
                                    {
                                        // -39 ends this path's record loop; -37 or another nonzero
                                        // result moves to the next record.
                                        if (copyResult == -39)
                                        {//拷贝失败
                                            break;
                                        }
                                        else if (copyResult == -37)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            //for all backupfiles,insert one by one.
            try
            {
                // A single insert runs after all paths, and only when something was queued; a
                // failure is only logged.
                if (modifyManifest.Count > 0)
                {
                    _dataDal.InsertManifestDB(_currentBackupPath, modifyManifest);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Transfer voicemail attachment failed.Message:" + ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Always returns false without doing any work; the selected deleted items are not inserted
        /// here.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            return false;
        }
    }
}
