/*
 * Writes the user's selected bookmark records into the bookmark database held by BookmarkDataDAL,
 * then places that database in the current backup with refreshed manifest entries.
 * MergeInsertDataToDataBase takes the selected items from AddBookmarkItemList and inserts the
 * ordinary ones, then the ones marked IsDeleteData; after that it rewrites manifest records in
 * both the source backup and the current backup. InsertDeletedDataToDataBase instead inserts the
 * selected items from BookmarkDelItemList and touches only the current backup. Both run their
 * inserts before copying _dataDal.dbPath, so the copied file and its manifest size and hash
 * include the inserted rows. The backup paths come only from the three-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqliteDAO.Model;
using SqliteDAO.DeviceData;
using System.IO;
using ToolsBag.Tool;
using ToolsBag.SysLog;
using SysLog = ToolsBag.SysLog;

namespace RecoveryBLL.RecoveryData.Bookmark
{
    /// <summary>
    /// 操作设备上的书签数据库
    /// </summary>
    public class BookmarkDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// Holds the selection lists, the working database path, and dbKeyName, the name the file
        /// takes inside a backup; every method here reads it.
        /// </summary>
        private BookmarkDataDAL _dataDal;

        /// <summary>
        /// Empty unless the three-argument constructor sets them. The merge needs both paths, while
        /// the deleted-data restore needs only the current one.
        /// </summary>
        private string _sourceBackupPath = "";
        private string _currentBackupPath = "";




        /// <summary>
        /// Enough for the query methods, but both insert entry points return false because the
        /// backup paths stay empty.
        /// </summary>
        public BookmarkDeviceRecovery(BookmarkDataDAL dataDal)
        {
            _dataDal = dataDal;
        }

        public BookmarkDeviceRecovery(BookmarkDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }


        /// <summary>
        /// 获取需要恢复至手机的数据
        /// </summary>
        /// <returns></returns>
        public List<BookmarkModel> GetRecoverDeviceData()
        {
            // Returns null, not an empty list, both when the DAL is missing and when
            // AddBookmarkItemList is null; callers test for null and for Count > 0.
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            List<BookmarkModel> list = null;
            if (_dataDal.AddBookmarkItemList != null)
            {
                // Keeps items that are selected and not flagged as deleted data.
                // GetRecoverDeletedDeviceData takes the flagged ones, so each selected item lands
                // in exactly one of the two lists.
                list = _dataDal.AddBookmarkItemList.FindAll(n => n.IsSelected && !n.IsDeleteData);
            }
            return list;
        }

        /// <summary>
        /// 获取需要恢复至电脑的删除的数据
        /// </summary>
        /// <returns></returns>
        public List<BookmarkModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            List<BookmarkModel> list = null;
            if (_dataDal.BookmarkDelItemList != null)
            {
                // Reads a different list from the merge path: BookmarkDelItemList, filtered only
                // on IsSelected.
                list = _dataDal.BookmarkDelItemList.FindAll(n => n.IsSelected);
            }
            return list;
        }

        /// <summary>
        /// 获取需要恢复至手机的删除的数据
        /// </summary>
        /// <returns></returns>
        public List<BookmarkModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return null;
            }
            // Unlike the other two queries, this one returns an empty list rather than null when
            // AddBookmarkItemList is null.
            List<BookmarkModel> list = new List<BookmarkModel>();
            if (_dataDal.AddBookmarkItemList != null)
            {
                List<BookmarkModel> tempList = _dataDal.AddBookmarkItemList.FindAll(n => n.IsSelected && n.IsDeleteData);
                if (tempList != null)
                {
                    foreach (BookmarkModel model in tempList)
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 把数据入到数据库的函数
        /// </summary>
        public override bool MergeInsertDataToDataBase()
        {
            //==========================================================
            //添加源备份的数据库版本判断
            //==========================================================
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return false;
            }
            // Both paths are required because the source backup's manifest is patched as well as
            // the current one.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            // The source version is settled before any insert runs. Normally the DAL reads it from
            // the source backup; when IsiCloud9Backup is set, it is copied straight from
            // info.BackupiOSVersion.
            if (info.IsiCloud9Backup == false)
            {
                _dataDal.GetSourceBackupInfo(info.BackupiOSVersion, _sourceBackupPath);
            }
            else
                _dataDal._sourceVersion = info.BackupiOSVersion;
            //==========================================================
            try
            {
                //恢复至设备，
                List<BookmarkModel> list = GetRecoverDeviceData();
                // An empty or null selection is only logged, and the method still goes on to the
                // deleted items and then to UpdateManifest.
                if (list != null && list.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready common data insert to bookmark count:" + list.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData start");
                    _dataDal.InsertRecoverData(list);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery Bookmarks is null.");
                }

                //恢复已删除文件
                List<BookmarkModel> deletedList = GetRecoverDeletedDeviceData();
                // Runs after the ordinary insert inside the same try, so an exception in the first
                // insert skips this one too.
                if (deletedList != null && deletedList.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready deleted data insert to bookmark count:" + deletedList.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge BookmarkData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete bookmark is null.");
                }
            }
            catch (System.Exception ex)
            {
                // A failed insert ends the merge with false, before the manifest is updated.
                SysLog.LogMessager.WriteInfo("Insert bookmarks data Failed. Message:" + ex.ToString());
                return false;
            }
            // Reached only when both inserts succeeded or had nothing to do, and its result
            // becomes the method's result.
            return UpdateManifest();
        }

        /// <summary>
        /// 针对合并插入功能的把数据更新至Manifest的函数
        /// </summary>
        private bool UpdateManifest()
        {
            // info decides the layout of the source backup, while _dataDal.isOverTenVersion
            // decides the layout of the current backup, so the two folders are resolved
            // separately.
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    //更新 Manifest文件下数据库
                    //1.最终结果需要拷到的目标folder/文件全路径
                    string dbPath = "";
                    string destFolderPath = "";
                    //判断系统环境【即文件存储方式】
                    if (_dataDal.isOverTenVersion == true)
                    {
                        // In the foldered layout the file sits under a subfolder named by the
                        // first two characters of dbKeyName, e.g. key "ab12" goes to
                        // current/ab/ab12. Otherwise it sits directly in the backup folder. A key
                        // shorter than two characters throws, and the catch returns false.
                        string shortName = _dataDal.dbKeyName.Substring(0, 2);
                        destFolderPath = Path.Combine(_currentBackupPath, shortName);
                        dbPath = Path.Combine(destFolderPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        destFolderPath = _currentBackupPath;
                        dbPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }


                    //2将修改后的数据库拷贝至电脑端生成的目标备份路径下
                    //如果目标路径下已\生成了对应数据库文件，先删除原文件
                    if (File.Exists(_dataDal.dbPath))
                    {
                        // The copy happens only if the working database exists and the old target
                        // could be deleted first, because FileInfo.CopyTo without an overwrite
                        // flag throws when the destination exists.
                        FileInfo dbFiInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(dbPath))
                        {
                            dbFiInfo.CopyTo(dbPath);
                        }
                    }


                    //======================================================
                    //针对合并类型的 从之前的源备份路径读取MBDB，并修正，写入目标备份路径中

                    //1.将修改后的数据库文件全路径
                    string sourceFolderPath = "";
                    //判断系统环境【即文件存储方式】
                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        // Major version 10 or above puts the source file under the two-character
                        // subfolder; a 9.3 backup has Major 9 and uses the flat source path. The
                        // resulting source file is passed to CheckDBIsOpen before its manifest
                        // record is rewritten.
                        string shortName = _dataDal.dbKeyName.Substring(0, 2);
                        sourceFolderPath = Path.Combine(_sourceBackupPath, shortName);
                    }
                    else
                    {
                        sourceFolderPath = _sourceBackupPath;
                    }
                    //3.检查源数据库文件是否解锁
                    CheckDBIsOpen(Path.Combine(sourceFolderPath, _dataDal.dbKeyName));
                    //====================================================

                    if (info.BackupiOSVersion.Major >= 10)
                    {
                        //iOS10.modify mbdb 为 sqlite- Manifest.db
                        //1.先修改源备份中数据库文件的 Manifest.db 记录
                        long dbSize;
                        Byte[] dbHash;
                        // For the foldered layout, UpdateManifestDBFile yields a size and hash,
                        // which the DAL writes into the source backup's Manifest.db. Older backups
                        // have their mbdb entry updated instead.
                        UpdateManifestDBFile(sourceFolderPath, _dataDal.dbKeyName, out dbSize, out dbHash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, dbSize, dbHash);
                    }
                    else
                    {
                        //====================================================
                        //1.修改源备份路径下 Manifest.mbd 【原始的】
                        UpdateTargetBackupItemMBDBFile(sourceFolderPath, _dataDal.dbKeyName);
                    }


                    //================================================
                    //3.修改目标备份中对应被修改的备份文件绝对路径
                    if (_dataDal.isOverTenVersion == true)
                    {
                        //iOS10.modify mbdb 为 sqlite- Manifest.db
                        //先修改备份中数据库文件的 Manifest.db 记录
                        long dbSize;
                        Byte[] dbHash;
                        // Same two-way update for the current backup, using destFolderPath, which
                        // now holds the copied database.
                        UpdateManifestDBFile(destFolderPath, _dataDal.dbKeyName, out dbSize, out dbHash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, dbSize, dbHash);
                    }
                    else
                    {
                        //====================================================
                        //2.修改目标备份路径下 Manifest.mbd
                        UpdateTargetBackupItemMBDBFile(destFolderPath, _dataDal.dbKeyName);
                    }
                    //`==============
                }
            }
            catch (System.Exception)
            {
                // A copy or manifest failure is logged and the caller gets false.
                SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 把数据恢复至电脑的函数
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("BookmarkDataDAL is null.");
                return false;
            }
            // Only the current path is checked, because this restore never reads or writes the
            // source backup.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle.CreateInstence();
            try
            {

                //恢复已删除文件
                List<BookmarkModel> deletedList = GetCurrentDeletedData();
                // Only selected items from BookmarkDelItemList are inserted here; nothing from
                // AddBookmarkItemList is used on this path.
                if (deletedList != null && deletedList.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready deleted data insert to bookmark count:" + deletedList.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Insert BookmarkData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    SysLog.LogMessager.WriteInfo("----Step----:Insert BookmarkData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete bookmark is null.");
                }
            }
            catch (System.Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Insert bookmarks data Failed. Message:" + ex.ToString());
                return false;
            }
            // Always runs, even with no selection, so the manifest matches the file on disk.
            return UpdateTargetManifest();
        }

        /// <summary>
        /// 针对删除数据恢复功能的把数据更新至Manifest的函数
        /// </summary>
        private bool UpdateTargetManifest()
        {
            try
            {
                // Mirrors UpdateManifest without the source-backup steps, and the layout comes
                // only from isOverTenVersion.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    //更新 Manifest文件下数据库
                    //1.最终结果需要拷到的目标folder/文件全路径
                    string dbPath = "";
                    string destFolderPath = "";
                    //判断系统环境【即文件存储方式】
                    if (_dataDal.isOverTenVersion == true)
                    {
                        string shortName = _dataDal.dbKeyName.Substring(0, 2);
                        destFolderPath = Path.Combine(_currentBackupPath, shortName);
                        dbPath = Path.Combine(destFolderPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        destFolderPath = _currentBackupPath;
                        dbPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }


                    //2将修改后的数据库拷贝至电脑端生成的目标备份路径下
                    //如果目标路径下已\生成了对应数据库文件，先删除原文件
                    if (File.Exists(_dataDal.dbPath))
                    {
                        // Same guarded replace as in UpdateManifest. If there is no file at
                        // _dataDal.dbPath, nothing is copied, but the manifest record is still
                        // refreshed for whatever sits at dbPath.
                        FileInfo dbFiInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(dbPath))
                        {
                            dbFiInfo.CopyTo(dbPath);
                        }
                    }

                    if (_dataDal.isOverTenVersion == true)
                    {
                        //iOS10.modify mbdb 为 sqlite- Manifest.db
                        //先修改备份中数据库文件的 Manifest.db 记录
                        long dbSize;
                        Byte[] dbHash;
                        UpdateManifestDBFile(destFolderPath, _dataDal.dbKeyName, out dbSize, out dbHash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, dbSize, dbHash);
                    }
                    else
                    {
                        //====================================================
                        //3.修改目标备份路径下 Manifest.mbd
                        UpdateTargetBackupItemMBDBFile(destFolderPath, _dataDal.dbKeyName);
                    }
                    //================
                }
            }
            catch (System.Exception)
            {
                SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }
    }
}
