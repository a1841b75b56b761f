/*
 * Writes the user's selected calendar records into the calendar database held by CalendarDataDAL,
 * then places that database in the current backup with matching manifest records, following the
 * same steps as BookmarkDeviceRecovery. The merge path takes both groups from AddCalendarItemList:
 * it sends the row IDs of the selected ordinary items and the full models of the selected deleted
 * items. It then rewrites manifest entries for the source and current backups. The deleted-data
 * path inserts the selected items from CalendarDelItemList and updates only the current backup.
 * Inserts always come before the manifest step, which copies _dataDal.dbPath and records its size
 * and hash.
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

namespace RecoveryBLL.RecoveryData.Calendar
{
    /// <summary>
    /// 操作设备上的日历数据库
    /// </summary>
    public class CalendarDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// Supplies the selection lists, the working database file, and dbKeyName, the name the
        /// file takes inside a backup.
        /// </summary>
        private CalendarDataDAL _dataDal;

        /// <summary>
        /// Both stay empty with the one-argument constructor, which makes MergeInsertDataToDataBase
        /// and InsertDeletedDataToDataBase return false at their path checks.
        /// </summary>
        private string _sourceBackupPath = "";
        private string _currentBackupPath = "";


        /// <summary>
        /// With only the DAL, the query methods work, but both insert entry points stop at the path
        /// check.
        /// </summary>
        public CalendarDeviceRecovery(CalendarDataDAL dataDal)
        {
            _dataDal = dataDal;
        }

        public CalendarDeviceRecovery(CalendarDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }


        /// <summary>
        /// 获取需要恢复至手机的日历数据
        /// </summary>
        /// <returns></returns>
        public List<int> GetRecoverDeviceData()
        {
            // A missing DAL gives null, while a null AddCalendarItemList gives an empty list, so
            // callers test both for null and for Count.
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }
            List<int> list = new List<int>();
            if (_dataDal.AddCalendarItemList != null)
            {
                // Only RowID is kept for each selected item not flagged IsDeleteData, e.g.
                // selected rows 3 and 7 give [3, 7]. InsertRecoverData works from these IDs rather
                // than from the models.
                List<CalendarModel> tempList = _dataDal.AddCalendarItemList.FindAll(n => n.IsSelected && !n.IsDeleteData);
                if (tempList != null)
                {
                    foreach (CalendarModel model in tempList)
                    {
                        list.Add(model.RowID);
                    }
                }
            }

            return list;

        }

        /// <summary>
        /// 获取需要恢复至手机的删除的日历数据
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }
            List<CalendarModel> list = new List<CalendarModel>();
            if (_dataDal.AddCalendarItemList != null)
            {
                // The flagged items go here as whole models, so together with GetRecoverDeviceData
                // each selected item of AddCalendarItemList is handled once.
                List<CalendarModel> tempList = _dataDal.AddCalendarItemList.FindAll(n => n.IsSelected && n.IsDeleteData);
                if (tempList != null)
                {
                    foreach (CalendarModel model in tempList)
                    {
                        list.Add(model);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// 获取需要恢复至电脑的删除的日历数据
        /// </summary>
        /// <returns></returns>
        public List<CalendarModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return null;
            }
            // Returns null when CalendarDelItemList is null, and otherwise the selected items,
            // which may be none.
            List<CalendarModel> list = null;
            if (_dataDal.CalendarDelItemList != null)
            {
                list = _dataDal.CalendarDelItemList.FindAll(n => n.IsSelected);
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
                // Returns false here before anything is written.
                SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            // The source path is needed because this path also rewrites the source backup's
            // manifest record.
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle info = InfoHelpSingle.CreateInstence();
            // Fixes the DAL's source version before inserting. It is normally read from the source
            // backup, or taken from info.BackupiOSVersion when IsiCloud9Backup is set.
            if (info.IsiCloud9Backup == false)
            {
                _dataDal.GetSourceBackupInfo(info.BackupiOSVersion, _sourceBackupPath);
            }
            else
                _dataDal._sourceVersion = info.BackupiOSVersion;
            //==========================================================
            try
            {
                //恢复至设备   
                List<int> list = GetRecoverDeviceData();
                // Having nothing selected is not an error; the method logs it and moves on to the
                // deleted items and the manifest step.
                if (list != null && list.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready common data insert to calendar count:" + list.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData start");
                    // InsertRecoverData receives row IDs here, whereas the bookmark version passes
                    // models.
                    _dataDal.InsertRecoverData(list);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery calendar is null.");
                }

                //恢复已删除文件
                List<CalendarModel> deletedList = GetRecoverDeletedDeviceData();
                // Shares the try with the ordinary insert, so if that insert throws, these rows
                // are not written.
                if (deletedList != null && deletedList.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready deleted data insert to calendar count:" + deletedList.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    SysLog.LogMessager.WriteInfo("----Step----:Merge calendarData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete calendarData is null.");
                }
            }
            catch (System.Exception ex)
            {
                // An insert failure is logged and returns false, before the manifest is updated.
                SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }
            // Returned as is, so a false here means the inserts succeeded but the backup files
            // were not fully updated.
            return UpdateManifest();
        }

        /// <summary>
        /// 针对合并插入功能的把数据更新至Manifest的函数
        /// </summary>
        private bool UpdateManifest()
        {
            // The source layout is picked from info.BackupiOSVersion and the current layout from
            // _dataDal.isOverTenVersion, so each folder is worked out on its own.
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
                        // The subfolder is the first two characters of dbKeyName, so key "cd34"
                        // ends up at current/cd/cd34. A key under two characters throws, and the
                        // catch returns false.
                        string shortName = _dataDal.dbKeyName.Substring(0, 2);
                        destFolderPath = Path.Combine(_currentBackupPath, shortName);
                        dbPath = Path.Combine(destFolderPath, _dataDal.dbKeyName);
                    }
                    else
                    {
                        // In the older layout the file sits directly in the current backup folder
                        // under dbKeyName.
                        destFolderPath = _currentBackupPath;
                        dbPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }


                    //2将修改后的数据库拷贝至电脑端生成的目标备份路径下
                    //如果目标路径下已\生成了对应数据库文件，先删除原文件
                    if (File.Exists(_dataDal.dbPath))
                    {
                        // Runs only if the working database exists. The old target must be removed
                        // first because FileInfo.CopyTo(string) throws when the destination
                        // exists, and if deletion fails the copy is skipped.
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
                        // Major 10 and above uses the two-character subfolder for the source as
                        // well; Major 9 or lower uses the flat path, and CheckDBIsOpen then runs
                        // on the resolved source file.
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
                        // UpdateManifestDBFile fills dbSize and dbHash for the file in
                        // sourceFolderPath, and the DAL writes them into the source backup's
                        // Manifest.db.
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
                        // The same pair is then worked out for the copied file in destFolderPath
                        // and written into the current backup's Manifest.db.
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
                // Any failure while copying or patching manifests is logged and returns false.
                SysLog.LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 把数据库恢复至电脑的函数
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                SysLog.LogMessager.WriteInfo("CalendarDataDAL is null.");
                return false;
            }
            // Only the current backup is touched on this path, so the source path may be empty.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                SysLog.LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            try
            {
                //恢复已删除文件
                List<CalendarModel> deletedList = GetCurrentDeletedData();
                // Items come from CalendarDelItemList filtered on IsSelected, not from
                // AddCalendarItemList.
                if (deletedList != null && deletedList.Count > 0)
                {
                    SysLog.LogMessager.WriteInfo("Ready deleted data insert to calendar count:" + deletedList.Count);
                    SysLog.LogMessager.WriteInfo("----Step----:Insert calendarData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedList);
                    SysLog.LogMessager.WriteInfo("----Step----:Insert calendarData delete data finished");
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Get recovery delete calendarData is null.");
                }
            }
            catch (System.Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Insert calendar data Failed. Message:" + ex.ToString());
                return false;
            }

            // Runs also when nothing was selected, so the manifest matches whatever file is on
            // disk.
            return UpdateTargetManifest();
        }

        /// <summary>
        /// 针对删除数据恢复功能的把数据更新至Manifest的函数
        /// </summary>
        private bool UpdateTargetManifest()
        {
            try
            {
                // Same as UpdateManifest minus the source-backup steps, with the layout taken only
                // from isOverTenVersion.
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
                        FileInfo dbFiInfo = new FileInfo(_dataDal.dbPath);
                        // Replaces the target file only after deleting the old one succeeds.
                        // Otherwise the previous file stays, and its manifest record is refreshed
                        // as it is.
                        if (Tools.TryDeleteFile(dbPath))
                        {
                            dbFiInfo.CopyTo(dbPath);
                        }
                    }

                    // Foldered backups get a new size and hash in Manifest.db, and others get
                    // their mbdb entry updated through the base helper.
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
