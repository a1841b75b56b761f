/*
 * Selected reminder items held by a ReminderDataDAL are written into backup databases, after which
 * the DAL's database file is copied into the current backup and the matching manifest records are
 * refreshed. GetRecoverDeviceData and GetRecoverDeletedDeviceData split the selected items of
 * AddReminderItemList by their deleted flag, and GetCurrentDeletedData takes the selected items of
 * the separate ReminderDelItemList. MergeInsertDataToDataBase needs both backup paths, sets up the
 * DAL's source version, inserts both groups, then copies the file and updates the manifests of the
 * source and current backups. InsertDeletedDataToDataBase needs only the current path and updates
 * the current backup alone. Every failure is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Reminder
{
    /// <summary>
    /// 重建设备提示事件操作类
    /// </summary>
    public class ReminderDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// Reminder数据操作类实例
        /// </summary>
        private ReminderDataDAL _dataDal;
        /// <summary>
        /// 源备份路径
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// 当前备份路径
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// Leaves both paths empty, so MergeInsertDataToDataBase and InsertDeletedDataToDataBase
        /// stop at their path checks and return false; only the three Get methods are usable from
        /// an instance built this way.
        /// </summary>
        public ReminderDeviceRecovery(ReminderDataDAL dataDal)
        {
            _dataDal = dataDal;
        }

        /// <summary>
        /// 初始化 ReminderDeviceRecovery 类型的新实例。
        /// 【不允许修改】
        /// </summary>
        /// <param name="dataDal">Reminder数据操作类实例</param>
        /// <param name="sourceBackupPath">源备份路径</param>
        /// <param name="currentBackupPath">当前备份路径</param>
        public ReminderDeviceRecovery(ReminderDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// 获取提示事件数据 【不允许修改】
        /// </summary>
        /// <returns>返回提示事件数据列表</returns>
        public List<int> GetRecoverDeviceData()
        {
            // A null DAL yields null rather than an empty list, which is why
            // MergeInsertDataToDataBase tests the result for null as well as for a zero count.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return null;
            }

            // Starts empty, so a null AddReminderItemList gives an empty list, not null.
            List<int> resultList = new List<int>();
            if (_dataDal.AddReminderItemList != null)
            {
                // Keeps items that are selected and not flagged as deleted; for example, of three
                // items (selected and live, selected and deleted, unselected) only the first
                // passes, giving one RowID.
                List<CalendarModel> list = _dataDal.AddReminderItemList.FindAll(delegate(CalendarModel n)
                {
                    return n.IsSelected == true
                    && n.IsDeleteData == false;
                });

                if (list != null)
                {
                    foreach (CalendarModel model in list)
                    {
                        // Only the RowID is collected, so InsertRecoverData receives row
                        // identifiers rather than the models themselves.
                        resultList.Add(model.RowID);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// 获取提示事件已删除的数据 【不允许修改】
        /// </summary>
        /// <returns>返回提示事件数据列表</returns>
        public List<CalendarModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return null;
            }

            List<CalendarModel> resultList = new List<CalendarModel>();
            if (_dataDal.AddReminderItemList != null)
            {
                // Same filter as GetRecoverDeviceData with the deleted flag inverted, so the two
                // methods split the selected items into disjoint sets; whole models are returned
                // here because InsertRecovertDeletedData takes models.
                List<CalendarModel> list = _dataDal.AddReminderItemList.FindAll(delegate(CalendarModel n)
                {
                    return n.IsSelected == true
                    && n.IsDeleteData == true;
                });

                if (list != null)
                {
                    foreach (CalendarModel model in list)
                    {
                        resultList.Add(model);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// 获取当前设备已删除的数据 【不允许修改】
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return null;
            }

            // Unlike the two methods above, this reads the separate ReminderDelItemList and
            // returns null, not an empty list, when that list is null.
            List<CalendarModel> result = null;
            if (_dataDal.ReminderDelItemList != null)
            {
                // Selection is the only test; the IsDeleteData flag of these items is not checked.
                result = _dataDal.ReminderDelItemList.FindAll(n => n.IsSelected == true);
            }

            return result;
        }

        /// <summary>
        /// 合并恢复数据到源备份
        /// </summary>
        /// <returns></returns>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return false;
            }

            // Both paths are required because this method copies into the current backup and
            // rewrites manifest records in both backups.
            if (String.IsNullOrEmpty(_sourceBackupPath) || String.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // The iOS version and iCloud flag come from InfoHelpSingle; a non-iCloud backup has
            // the DAL read its source information from the source path, an iCloud one only gets
            // the version assigned, and either way this happens before any insert.
            InfoHelpSingle helpInfo = InfoHelpSingle.CreateInstence();
            if (helpInfo.IsiCloud9Backup == false)
            {
                _dataDal.GetSourceBackupInfo(helpInfo.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = helpInfo.BackupiOSVersion;
            }

            // An insert error is logged and returns false, before the file copy and manifest
            // update.
            try
            {
                // Live items are inserted before deleted ones; if the first insert throws, the
                // deleted items are never inserted and the method returns false.
                List<int> list = GetRecoverDeviceData();

                if (list != null && list.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to reminder count:" + list.Count);
                    LogMessager.WriteInfo("----Step----:Merge ReminderData start");

                    _dataDal.InsertRecoverData(list);

                    LogMessager.WriteInfo("----Step----:Merge ReminderData finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery reminder is null.");
                }

                //将已删除的数据，插入删除表中
                List<CalendarModel> listDeleted = GetRecoverDeletedDeviceData();

                if (listDeleted != null && listDeleted.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to reminder count:" + listDeleted.Count);
                    LogMessager.WriteInfo("----Step----:Merge ReminderData delete data start");

                    _dataDal.InsertRecovertDeletedData(listDeleted);

                    LogMessager.WriteInfo("----Step----:Merge ReminderData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }

            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert reminder data Failed. Message:" + ex.ToString());
                return false;
            }

            try
            {
                if (!String.IsNullOrEmpty(_currentBackupPath))
                {
                    string desPath = "";
                    string targetDir = "";
                    // With isOverTenVersion the backup keeps files in a subfolder named by the
                    // first two characters of the key, so key "abcd" goes to <current>/ab/abcd;
                    // otherwise it goes straight to <current>/abcd. A key shorter than two
                    // characters makes Substring throw, which the catch turns into false.
                    if (_dataDal.isOverTenVersion)
                    {
                        string targetHashDirPath = _dataDal.dbKeyName.Substring(0, 2);
                        targetDir = Path.Combine(_currentBackupPath, targetHashDirPath);
                        desPath = Path.Combine(targetDir, _dataDal.dbKeyName);
                    }
                    else
                    {
                        targetDir = _currentBackupPath;
                        desPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }

                    // The DAL's database is copied only if it exists and only after TryDeleteFile
                    // reports success, since CopyTo without overwrite throws when the destination
                    // exists; a failed delete skips the copy but the manifest updates below still
                    // run.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        /* Delete the outdated target database file from backup. */
                        FileInfo fi = new FileInfo(_dataDal.dbPath);
                        bool ret = Tools.TryDeleteFile(desPath);
                        if (ret == true)
                        {
                            /* Move the new source database file to the backup. */
                            fi.CopyTo(desPath);
                        }
                    }

                    string sourceDir = "";
                    // The source layout is chosen from the backup's iOS major version in
                    // InfoHelpSingle, not from isOverTenVersion, so the source and current backups
                    // can use different layouts.
                    if (helpInfo.BackupiOSVersion.Major >= 10)
                    {
                        string sourceHashDirPath = _dataDal.dbKeyName.Substring(0, 2);
                        sourceDir = Path.Combine(_sourceBackupPath, sourceHashDirPath);
                    }
                    else
                    {
                        sourceDir = _sourceBackupPath;
                    }

                    // Runs on the source backup's copy of the database before that backup's
                    // manifest record is rewritten.
                    CheckDBIsOpen(Path.Combine(sourceDir, _dataDal.dbKeyName));
                                        
                    // For major version 10 and up, UpdateManifestDBFile yields the file's size and
                    // hash from sourceDir and the DAL writes them into the source backup's
                    // manifest; older backups go through UpdateTargetBackupItemMBDBFile instead.
                    if (helpInfo.BackupiOSVersion.Major >= 10)
                    {
                        /* Find the Length and hash_BLOB for Manifest.db. */
                        long manifestFileSize = 0;
                        byte[] manifestHash = null;
                        UpdateManifestDBFile(sourceDir, _dataDal.dbKeyName, out manifestFileSize, out manifestHash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, manifestFileSize, manifestHash);
                    }
                    else
                    {
                        //备份中Manifest.db和Manifest.db互相重建关系
                        UpdateTargetBackupItemMBDBFile(sourceDir, _dataDal.dbKeyName);
                    }

                     // Same update for the current backup, with the layout and targetDir chosen
                     // above from isOverTenVersion.
                     if (_dataDal.isOverTenVersion)
                    {
                        long targetFileSize = 0;
                        byte[] targetHash = null;
                        UpdateManifestDBFile(targetDir, _dataDal.dbKeyName, out targetFileSize, out targetHash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, targetFileSize, targetHash);
                    }
                    else
                    {
                        //备份中Manifest.db和Manifest.db互相重建关系
                        UpdateTargetBackupItemMBDBFile(targetDir, _dataDal.dbKeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Copy and manifest failures are logged and return false.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed. Message:" + ex.ToString());
                return false;
            }

            // True is returned even when both selections were empty, because the copy and manifest
            // updates run regardless.
            return true;
        }

        /// <summary>
        /// 向提示事件表插入已删除的数据
        /// </summary>
        /// <returns>成功 -TRUE;失败 -FALSE</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ReminderDataDAL is null.");
                return false;
            }

            // Only the current path is needed, since this method writes to the current backup
            // alone; the source path, InfoHelpSingle and the DAL's source version are never used
            // here.
            if (String.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            try
            {
                //将已删除的数据，插入删除表中
                List<CalendarModel> listDeleted = GetCurrentDeletedData();

                // A null result (no ReminderDelItemList) and an empty one both skip the insert,
                // yet the copy and manifest update below still run.
                if (listDeleted != null && listDeleted.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to reminder count:" + listDeleted.Count);
                    LogMessager.WriteInfo("----Step----:Insert ReminderData delete data start");

                    _dataDal.InsertRecovertDeletedData(listDeleted);

                    LogMessager.WriteInfo("----Step----:Insert ReminderData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }

            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert reminder data Failed. Message:" + ex.ToString());
                return false;
            }

            try
            {
                if (!String.IsNullOrEmpty(_currentBackupPath))
                {
                    string desPath = "";
                    string targetDir = "";
                    if (_dataDal.isOverTenVersion)
                    {
                        string targetHashDirPath = _dataDal.dbKeyName.Substring(0, 2);
                        targetDir = Path.Combine(_currentBackupPath, targetHashDirPath);
                        desPath = Path.Combine(targetDir, _dataDal.dbKeyName);
                    }
                    else
                    {
                        targetDir = _currentBackupPath;
                        desPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }

                    // Same delete-then-copy step as in MergeInsertDataToDataBase, so a failed
                    // delete again skips the copy without failing the method.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        /* Delete the outdated target database file from backup. */
                        FileInfo fi = new FileInfo(_dataDal.dbPath);
                        bool ret = Tools.TryDeleteFile(desPath);
                        if (ret == true)
                        {
                            /* Move the new source database file to the backup. */
                            fi.CopyTo(desPath);
                        }
                    }

                    // Only the current backup's manifest is refreshed; the source backup is left
                    // as it is.
                    if (_dataDal.isOverTenVersion)
                    {
                        long targetFileSize = 0;
                        byte[] targetHash = null;
                        UpdateManifestDBFile(targetDir, _dataDal.dbKeyName, out targetFileSize, out targetHash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, targetFileSize, targetHash);
                    }
                    else
                    {
                        //备份中Manifest.db和Manifest.db互相重建关系
                        UpdateTargetBackupItemMBDBFile(targetDir, _dataDal.dbKeyName);
                    }
                    
                }
            }
            catch (Exception)
            {
                // Unlike the insert failure above, the exception detail is not written to the log
                // here.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }

            return true;
        }

    }
}
