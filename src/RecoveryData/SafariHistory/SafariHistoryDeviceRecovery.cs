/*
 * Selected Safari history entries held by a SafariHistoryDataDAL are written into backup
 * databases, after which the DAL's database file is copied into the current backup and the
 * matching manifest records are refreshed. GetRecoverDeviceData and GetRecoverDeletedDeviceData
 * split the selected entries of AddSafariHistoryItem by their deleted flag, and
 * GetCurrentDeletedData takes the selected entries of the separate deleted list.
 * MergeInsertDataToDataBase needs both paths, sets up the DAL's source version, inserts both
 * groups and then calls UpdateManifest, which covers the source and current backups.
 * InsertDeletedDataToDataBase needs only the current path, inserts the current deleted entries and
 * calls UpdateTargetManifest, which covers the current backup alone. Each failure is logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag;
using ToolsBag.SysLog;
using ToolsBag.Tool;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.SafariHistory
{
    /// <summary>
    /// 重建设备Safari历史记录操作类
    /// </summary>
    public class SafariHistoryDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// safari数据操作类实例
        /// </summary>
        private SafariHistoryDataDAL _dataDal;
        /// <summary>
        /// 源备份路径
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// 当前备份路径
        /// </summary>
        private string _currentBackupPath = "";

        /// <summary>
        /// Leaves both paths empty, so both write methods stop at their path checks with false;
        /// only the Get methods are usable from an instance built this way.
        /// </summary>
        public SafariHistoryDeviceRecovery(SafariHistoryDataDAL dataDal)
        {
            _dataDal = dataDal;
        }

        /// <summary>
        /// 初始化 SafariHistoryDeviceRecovery 类型的新实例。
        /// 【不允许修改】
        /// </summary>
        /// <param name="dataDal">Safari数据操作类实例</param>
        /// <param name="sourceBackupPath">源备份路径</param>
        /// <param name="currentBackupPath">当前备份路径</param>
        public SafariHistoryDeviceRecovery(SafariHistoryDataDAL dataDal,string sourceBackupPath,string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// 获取Safari历史记录 【不允许修改】
        /// </summary>
        /// <returns>返回Safari历史记录列表</returns>
        public List<SafariHistoryModel> GetRecoverDeviceData()
        {
            // A null DAL gives null, which callers see apart from the empty list returned when
            // AddSafariHistoryItem is null.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return null;
            }

            List<SafariHistoryModel> resultList = new List<SafariHistoryModel>();
            if (_dataDal.AddSafariHistoryItem != null)
            {
                // Keeps entries that are selected and not flagged deleted and returns the models
                // themselves; e.g. of entries (selected, live), (selected, deleted), (unselected,
                // live) only the first is returned.
                List<SafariHistoryModel> list = _dataDal.AddSafariHistoryItem.FindAll(delegate(SafariHistoryModel n)
                {
                    return n.IsSelected == true
                    && n.IsDeleteData == false;
                });

                if (list != null)
                {
                    foreach (SafariHistoryModel model in list)
                    {
                        resultList.Add(model);
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// 获取Safari历史记录已删除的数据 【不允许修改】
        /// </summary>
        /// <returns>返回Safari历史记录列表</returns>
        public List<SafariHistoryModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return null;
            }

            List<SafariHistoryModel> resultList = new List<SafariHistoryModel>();
            if (_dataDal.AddSafariHistoryItem != null)
            {
                // The same list filtered with the deleted flag set, so among selected entries this
                // is the complement of GetRecoverDeviceData and no entry appears in both results.
                List<SafariHistoryModel> list = _dataDal.AddSafariHistoryItem.FindAll(delegate(SafariHistoryModel n)
                {
                    return n.IsSelected == true
                    && n.IsDeleteData == true;
                });

                if (list != null)
                {
                    foreach (SafariHistoryModel model in list)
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
        public List<SafariHistoryModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return null;
            }

            // Stays null when SafariHistoryDelItemList is null, unlike the two methods above,
            // which return an empty list in that case.
            List<SafariHistoryModel> result = null;
            if (_dataDal.SafariHistoryDelItemList != null)
            {
                // Only IsSelected is tested; the deleted flag of these entries is not consulted.
                result = _dataDal.SafariHistoryDelItemList.FindAll(n => n.IsSelected == true);
            }

            return result;
        }

        /// <summary>
        /// 合并恢复数据到源备份,并恢复已删除的数据到当前设备
        /// </summary>
        /// <returns></returns>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return false;
            }

            // Both paths are required since UpdateManifest writes manifest records into the source
            // backup as well as the current one.
            if (String.IsNullOrEmpty(_sourceBackupPath) || String.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            // For a non-iCloud backup the DAL reads its source information from the source path,
            // for an iCloud one it is only given the backup version; either way this is done
            // before any insert.
            InfoHelpSingle helpInfo = InfoHelpSingle.CreateInstence();
            if (helpInfo.IsiCloud9Backup == false)
            {
                _dataDal.GetSourceBackupInfo(helpInfo.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = helpInfo.BackupiOSVersion;
            }

            // An insert failure is logged and returns false, before the manifest update below.
            try
            {
                // Live entries are inserted before deleted ones; an exception in either insert
                // skips the rest, including UpdateManifest, and returns false.
                List<SafariHistoryModel> list = GetRecoverDeviceData();

                if (list != null && list.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to safarihistory count:" + list.Count);
                    LogMessager.WriteInfo("----Step----:Merge SafariHistoryData start");
                    _dataDal.InsertRecoverData(list);
                    LogMessager.WriteInfo("----Step----:Merge SafariHistoryData finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery SafariHistory is null.");
                }

                //将已删除的数据，插入删除表中
                List<SafariHistoryModel> listDeleted = GetRecoverDeletedDeviceData();

                // A null or empty list only logs and skips this insert, without failing the
                // method.
                if (listDeleted != null && listDeleted.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to safarihistory count:" + listDeleted.Count);
                    LogMessager.WriteInfo("----Step----:Merge SafariHistoryData delete data start");
                    _dataDal.InsertRecovertDeletedData(listDeleted);
                    LogMessager.WriteInfo("----Step----:Merge SafariHistoryData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert SafariHistory data Failed. Message:" + ex.ToString());
                return false;
            }

            // Reached even when nothing was selected, so the copy and manifest updates still run
            // and decide the return value.
            return UpdateManifest();
        }

        /// <summary>
        /// Copies the DAL's database into the current backup, then rewrites the manifest record for
        /// that database first in the source backup and then in the current one; returns false if
        /// any step throws.
        /// </summary>
        private bool UpdateManifest()
        {
            // Its iOS version picks the source backup layout, while the current backup layout
            // follows the DAL's isOverTenVersion, so the two layouts may differ.
            InfoHelpSingle helpInfo = InfoHelpSingle.CreateInstence();
            try
            {
                if (!String.IsNullOrEmpty(_currentBackupPath))
                {
                    string desPath = "";
                    string targetDir = "";
                    // With isOverTenVersion files sit in a subfolder named by the first two
                    // characters of the key, so key "abcd" lands at <current>/ab/abcd, otherwise
                    // at <current>/abcd; a key under two characters makes Substring throw and the
                    // method return false.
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

                    // The copy happens only when the DAL's file exists and TryDeleteFile reports
                    // the old copy gone, since CopyTo without overwrite throws on an existing
                    // destination; if deletion fails the copy is skipped but both manifest updates
                    // still run.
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
                    
                    // For major version 10 and up the size and hash are read from the file in
                    // sourceDir and written into the source backup's Manifest.db by the DAL; older
                    // backups use UpdateTargetBackupItemMBDBFile instead.
                    if (helpInfo.BackupiOSVersion.Major >= 10)
                    {
                        /* Find the Length and hash_BLOB for Manifest.db. */
                        long targetFileSize = 0;
                        byte[] targetHash = null;
                        UpdateManifestDBFile(sourceDir, _dataDal.dbKeyName, out targetFileSize, out targetHash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, targetFileSize, targetHash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(sourceDir, _dataDal.dbKeyName);
                    }

                    // Same update for the current backup, using the targetDir chosen from
                    // isOverTenVersion above.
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
                // Any failure in the copy or in either manifest update is logged and reported to
                // the caller as false.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            // True also covers the case where the DAL's file did not exist and nothing was copied.
            return true;
        }

        /// <summary>
        /// 向Safari历史记录表插入已删除的数据
        /// </summary>
        /// <returns>成功 -TRUE,失败-FALSE</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("SafariHistoryDataDAL is null.");
                return false;
            }

            // Only the current path is needed, since UpdateTargetManifest touches the current
            // backup alone and the source path is never read on this route.
            if (String.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }

            try
            {
                //将已删除的数据，插入删除表中
                List<SafariHistoryModel> listDeleted = GetCurrentDeletedData();

                // A null list, when SafariHistoryDelItemList is null, and an empty one both skip
                // the insert without failing.
                if (listDeleted != null && listDeleted.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to safarihistory count:" + listDeleted.Count);
                    LogMessager.WriteInfo("----Step----:Insert SafariHistoryData delete data start");
                    _dataDal.InsertRecovertDeletedData(listDeleted);
                    LogMessager.WriteInfo("----Step----:Insert SafariHistoryData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert SafariHistory data Failed. Message:" + ex.ToString());
                return false;
            }

            // Runs even after an empty list; the method returns whether the update succeeded.
            return UpdateTargetManifest();
        }

        /// <summary>
        /// 更新当前Manifest库
        /// </summary>
        private bool UpdateTargetManifest()
        {
            // Repeats the copy and the current-backup half of UpdateManifest, with no
            // CheckDBIsOpen call and no change to the source backup.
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

                    // The copy follows only a successful delete of the old file, since CopyTo
                    // without overwrite throws when the destination exists; a failed delete still
                    // lets the manifest update run.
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

                    // The DAL's isOverTenVersion, not the InfoHelpSingle version, picks between
                    // the manifest database and the older per-item record for the current backup.
                    if (_dataDal.isOverTenVersion)
                    {
                        //取得Manifest.db文件的Length和hash，并更新Manifest.db文件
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
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            // True also covers the case where the DAL's file did not exist and nothing was copied.
            return true;
        }
    }
}
