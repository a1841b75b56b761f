/*
 * Writes selected call-history records back into iOS backup databases, then refreshes the manifest
 * entries for the changed files. MergeInsertDataToDataBase inserts selected live rows by row id
 * and selected deleted-flagged items from AddCallHistoryItems, then runs UpdateManifest over both
 * the source and the current backup. InsertDeletedDataToDataBase inserts selected items from
 * CallHistoryDelItemList and runs UpdateTargetManifest over the current backup alone. All database
 * work goes through the shared CallHistoryDataDAL, whose dbPath, dbKeyName and
 * callContactDBKeyName drive the copy and manifest steps. Failures in the insert and manifest
 * steps are logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System.Data.SQLite;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    /// <summary>
    /// Call history recovery class.
    /// </summary>
    public class CallHistoryDeviceRecovery : RecoveryDeviceBase
    {
        /// <summary>
        /// CallHistoryDataDAL instance.
        /// </summary>
        private CallHistoryDataDAL _dataDal;
        /// <summary>
        /// Source backup path.
        /// </summary>
        private string _sourceBackupPath = "";
        /// <summary>
        /// Current backup path.
        /// </summary>
        private string _currentBackupPath = "";
        
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="callDataDal">Call history DataDAL instance.</param>
        public CallHistoryDeviceRecovery(CallHistoryDataDAL callDataDal)
        {
            // With this constructor both backup paths stay empty. MergeInsertDataToDataBase and
            // InsertDeletedDataToDataBase therefore return false at their path checks, and only
            // the selection methods do useful work.
            _dataDal = callDataDal;
        }
        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="callDataDal">Call history DataDAL instance.</param>
        /// <param name="sourceBackupPath">Source backup path.</param>
        /// <param name="currentBackupPath">Current backup path.</param>
        public CallHistoryDeviceRecovery(CallHistoryDataDAL callDataDal, string sourceBackupPath, string currentBackupPath)
        {
            // MergeInsertDataToDataBase needs both paths. InsertDeletedDataToDataBase checks only
            // the current path but still passes the source path to GetSourceBackupInfo.
            _dataDal = callDataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }
        /// <summary>
        /// Get data that need to recovery from database.
        /// </summary>
        /// <returns>List of row ids.</returns>
        public List<int> GetRecoverDeviceData()
        {
            // A missing DAL yields null. With a DAL present the result is always a list, which is
            // empty when nothing matches or AddCallHistoryItems is null.
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }
            List<int> rowIdList = new List<int>();
            if (_dataDal.AddCallHistoryItems != null)
            {
                // Only items that are selected and not flagged as deleted qualify, and their row
                // ids are what InsertRecoverData receives. Deleted-flagged items are taken by
                // GetRecoverDeletedDeviceData instead, so no item appears in both lists.
                List<CallHistoryModel> list = _dataDal.AddCallHistoryItems.FindAll(
                    n => n.IsSelected == true && n.IsDeleteData == false);
                if (list != null)
                {
                    foreach (CallHistoryModel model in list)
                    {
                        rowIdList.Add(model.RowId);
                    }
                }
            }
            return rowIdList;
        }
        /// <summary>
        /// Get data that deleted need to recovery from database.
        /// </summary>
        /// <returns>List of CallHistoryModel object.</returns>
        public List<CallHistoryModel> GetRecoverDeletedDeviceData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }
            List<CallHistoryModel> list = new List<CallHistoryModel>();
            if (_dataDal.AddCallHistoryItems != null)
            {
                // This filter is the complement of GetRecoverDeviceData's on the deleted flag.
                // Whole models are returned because InsertRecovertDeletedData takes models rather
                // than row ids.
                List<CallHistoryModel> modelList = _dataDal.AddCallHistoryItems.FindAll(
                    n => n.IsSelected == true && n.IsDeleteData == true);
                if (modelList != null)
                {
                    foreach (CallHistoryModel model in modelList)
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Get deleted data that device has.
        /// </summary>
        /// <returns>Selected deleted items.</returns>
        public List<CallHistoryModel> GetCurrentDeletedData()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return null;
            }
            // Unlike the two methods above, this returns null when CallHistoryDelItemList is null,
            // so callers test for null before Count. It reads a different list and filters on
            // IsSelected alone.
            List<CallHistoryModel> deletedList = null;
            if (_dataDal.CallHistoryDelItemList != null)
            {
                deletedList = _dataDal.CallHistoryDelItemList.FindAll(
                    n => n.IsSelected == true);
            }
            return deletedList;
        }
        /// <summary>
        /// Merge data to exists database.
        /// </summary>
        /// <returns>Success return true, otherwise false.</returns>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            // Both paths are required here because UpdateManifest writes into both the source and
            // the current backup.
            if (string.IsNullOrEmpty(_sourceBackupPath)
                || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // For an iCloud9 backup, GetSourceBackupInfo is skipped and only the DAL's
            // _sourceVersion is set from the backup's iOS version. Otherwise GetSourceBackupInfo
            // reads the source backup with that version.
            if (!infoHelp.IsiCloud9Backup)
            {
                _dataDal.GetSourceBackupInfo(infoHelp.BackupiOSVersion, _sourceBackupPath);
            }
            else
            {
                _dataDal._sourceVersion = infoHelp.BackupiOSVersion;
            }
            // An insert failure is logged and returns false, before the manifest is updated.
            try
            {
                //Ready recovery data
                List<int> rowIdList = GetRecoverDeviceData();
                // Live rows are inserted before deleted items. Each step is skipped, with a log
                // line, when its list is null or empty.
                if (rowIdList != null && rowIdList.Count > 0)
                {
                    LogMessager.WriteInfo("Ready common data insert to call count:" + rowIdList.Count);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData start");
                    _dataDal.InsertRecoverData(rowIdList);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery Call is null.");
                }
                //Ready recovery deleted data
                List<CallHistoryModel> deletedlist = GetRecoverDeletedDeviceData();
                if (deletedlist != null && deletedlist.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to call count:" + deletedlist.Count);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedlist);
                    LogMessager.WriteInfo("----Step----:Merge CallHistoryData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                return false;
            }
            //Update manifest
            return UpdateManifest();
        }
        /// <summary>
        /// Update manifest database
        /// </summary>
        private bool UpdateManifest()
        {
            // Every failure below is caught and logged, and UpdateManifest returns false instead of
            // throwing to its caller.
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // The manifest step runs only after both insert steps have finished.
            try
            {
                // An empty current path skips every step below and still returns true.
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string currentCallDBPath = "";
                    string currentCallSubDir = "";
                    // In the over-ten layout, the database sits in a subfolder named by the first
                    // two characters of dbKeyName. For example, key "ab12cd" resolves to
                    // "<current>/ab/ab12cd", while older layouts keep the file directly in the
                    // backup folder. Substring throws for a key shorter than two characters, and
                    // the catch turns that into false.
                    if (_dataDal.isOverTenVersion)
                    {
                        string subName = _dataDal.dbKeyName.Substring(0, 2);
                        currentCallSubDir = Path.Combine(_currentBackupPath, subName);
                        currentCallDBPath = Path.Combine(currentCallSubDir, _dataDal.dbKeyName);
                    }
                    else
                    {
                        currentCallSubDir = _currentBackupPath;
                        currentCallDBPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }
                    // The DAL's working database at dbPath replaces the current backup's copy. The
                    // old file is deleted first because FileInfo.CopyTo without overwrite throws
                    // when the target exists. If TryDeleteFile reports failure, the copy is
                    // skipped and the old file stays. If dbPath does not exist, nothing is copied,
                    // but the manifest steps still run.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo fileInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(currentCallDBPath))
                        {
                            fileInfo.CopyTo(currentCallDBPath);
                        }
                    }
                    string sourceMBDBPath = "";
                    // The source backup's layout is chosen by the backup's iOS major version. The
                    // current backup's layout, above and below, is chosen by the DAL's
                    // isOverTenVersion flag.
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        string subName = _dataDal.dbKeyName.Substring(0, 2);
                        sourceMBDBPath = Path.Combine(_sourceBackupPath, subName);
                    }
                    else
                    {
                        sourceMBDBPath = _sourceBackupPath;
                    }
                    // Both the call database and the call-contact database in the source folder go
                    // through CheckDBIsOpen before any manifest entry is refreshed.
                    CheckDBIsOpen(Path.Combine(sourceMBDBPath, _dataDal.dbKeyName));
                    CheckDBIsOpen(Path.Combine(sourceMBDBPath, _dataDal.callContactDBKeyName));

                    //Original update mbdb file
                    if (infoHelp.BackupiOSVersion.Major >= 10)
                    {
                        //Update calllocal backupMBDB
                        long fileSize;
                        byte[] hash;
                        // UpdateManifestDBFile yields the file size and hash, which are then
                        // written into the source backup's manifest database for the same key
                        // name.
                        UpdateManifestDBFile(sourceMBDBPath, _dataDal.dbKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.dbKeyName, fileSize, hash);
                        //Update callcontact backupMBDB
                        string subName = _dataDal.callContactDBKeyName.Substring(0, 2);
                        string tempCallContactDBPath = Path.Combine(_sourceBackupPath, subName);
                        UpdateManifestDBFile(tempCallContactDBPath, _dataDal.callContactDBKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_sourceBackupPath, _dataDal.callContactDBKeyName,
                            fileSize, hash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(sourceMBDBPath, _dataDal.dbKeyName);
                        UpdateTargetBackupItemMBDBFile(sourceMBDBPath, _dataDal.callContactDBKeyName);
                    }
                    // The same refresh is repeated for the current backup, so both backups record
                    // the new size and hash of each file.
                    if (_dataDal.isOverTenVersion)
                    {
                        //Update calllocal backupMBDB
                        long fileSize;
                        byte[] hash;
                        UpdateManifestDBFile(currentCallSubDir, _dataDal.dbKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName,
                            fileSize, hash);
                        //Update callcontact backupMBDB
                        string subName = _dataDal.callContactDBKeyName.Substring(0, 2);
                        string tempCallContactDBPath = Path.Combine(_currentBackupPath, subName);
                        UpdateManifestDBFile(tempCallContactDBPath, _dataDal.callContactDBKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.callContactDBKeyName,
                            fileSize, hash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(currentCallSubDir, _dataDal.dbKeyName);
                        UpdateTargetBackupItemMBDBFile(currentCallSubDir, _dataDal.callContactDBKeyName);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception ends here, including a failed delete, copy or substring. Steps
                // completed before the failure are not undone.
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Insert delete data to database.
        /// </summary>
        /// <returns>Success return true, otherwise false.</returns>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("CallHistoryDataDAL is null.");
                return false;
            }
            // Only the current path is required because UpdateTargetManifest touches the current
            // backup alone.
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            InfoHelpSingle infoHelp = InfoHelpSingle.CreateInstence();
            // There is no iCloud9 branch here. A false result from GetSourceBackupInfo stops the
            // method before any insert.
            if (!_dataDal.GetSourceBackupInfo(infoHelp.BackupiOSVersion, _sourceBackupPath))
            {
                LogMessager.WriteInfo("Get source backup info failed.");
                return false;
            }
            // As in MergeInsertDataToDataBase, an insert failure is logged and returns false,
            // before the target manifest is updated.
            try
            {
                //Ready recovery deleted data
                List<CallHistoryModel> deletedlist = GetCurrentDeletedData();
                // A null or empty selection skips the insert, but UpdateTargetManifest still runs
                // afterwards.
                if (deletedlist != null && deletedlist.Count > 0)
                {
                    LogMessager.WriteInfo("Ready deleted data insert to call count:" + deletedlist.Count);
                    LogMessager.WriteInfo("----Step----:Insert CallHistoryData delete data start");
                    _dataDal.InsertRecovertDeletedData(deletedlist);
                    LogMessager.WriteInfo("----Step----:Insert CallHistoryData delete data finished");
                }
                else
                {
                    LogMessager.WriteInfo("Get recovery delete call is null.");
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert call data Failed. Message:" + ex.ToString());
                return false;
            }
            return UpdateTargetManifest();
        }
        /// <summary>
        /// Update target manifest.
        /// </summary>
        private bool UpdateTargetManifest()
        {
            // Performs the current-backup half of UpdateManifest: it copies the DAL's database
            // over the current copy, then refreshes entries for the call and call-contact
            // databases. The source backup is not touched.
            try
            {
                if (!string.IsNullOrEmpty(_currentBackupPath))
                {
                    string currentCallDBPath;
                    string currentCallSubDir;
                    if (_dataDal.isOverTenVersion)
                    {
                        string subName = _dataDal.dbKeyName.Substring(0, 2);
                        currentCallSubDir = Path.Combine(_currentBackupPath, subName);
                        currentCallDBPath = Path.Combine(currentCallSubDir, _dataDal.dbKeyName);
                    }
                    else
                    {
                        currentCallSubDir = _currentBackupPath;
                        currentCallDBPath = Path.Combine(_currentBackupPath, _dataDal.dbKeyName);
                    }
                    // The same delete-before-copy rule applies as in UpdateManifest. A failed
                    // delete leaves the old file in place.
                    if (File.Exists(_dataDal.dbPath))
                    {
                        FileInfo fileInfo = new FileInfo(_dataDal.dbPath);
                        if (Tools.TryDeleteFile(currentCallDBPath))
                        {
                            fileInfo.CopyTo(currentCallDBPath);
                        }
                    }
                    if (_dataDal.isOverTenVersion)
                    {
                        //Update calllocal backupMBDB
                        long fileSize;
                        byte[] hash;
                        UpdateManifestDBFile(currentCallSubDir, _dataDal.dbKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName,
                            fileSize, hash);
                        //Update callcontact backupMBDB
                        string subName = _dataDal.callContactDBKeyName.Substring(0, 2);
                        string tempCallContactDBPath = Path.Combine(_currentBackupPath, subName);
                        UpdateManifestDBFile(tempCallContactDBPath, _dataDal.callContactDBKeyName, out fileSize, out hash);
                        _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.callContactDBKeyName,
                            fileSize, hash);
                    }
                    else
                    {
                        UpdateTargetBackupItemMBDBFile(currentCallSubDir, _dataDal.dbKeyName);
                        // In this branch currentCallSubDir equals _currentBackupPath, so both
                        // calls target the backup folder itself.
                        UpdateTargetBackupItemMBDBFile(_currentBackupPath, _dataDal.callContactDBKeyName);
                    }
                }
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("InsertDeletedDataToDataBase method.Update MBDB failed");
                return false;
            }
            return true;
        }
    }
}
