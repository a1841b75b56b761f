using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Merges selected contacts from a source backup into the current backup, and writes deleted
    /// ones back into it.
    /// </summary>
    public class ContactDeviceRecovery : RecoveryDeviceBase
    {
        private ContactDataDAL _dataDal;
        private string _sourceBackupPath = "";
        private string _currentBackupPath = "";

        public ContactDeviceRecovery(ContactDataDAL dataDal, string sourceBackupPath, string currentBackupPath)
        {
            _dataDal = dataDal;
            _sourceBackupPath = sourceBackupPath;
            _currentBackupPath = currentBackupPath;
        }

        /// <summary>
        /// Copies the selected contacts of ContactItemList from the source backup by row id, and
        /// writes the selected ones flagged as deleted data as new rows; then puts the database
        /// back into the current backup.
        /// </summary>
        public override bool MergeInsertDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDAL is null.");
                return false;
            }
            if (string.IsNullOrEmpty(_sourceBackupPath) || string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Source backup path is null.");
                return false;
            }
            if (!_dataDal.GetSourceBackupInfo(InfoHelpSingle.CreateInstence().BackupiOSVersion, _sourceBackupPath))
            {
                LogMessager.WriteInfo("Get source backup info failed.");
                return false;
            }
            try
            {
                List<ContactModel> selected = _dataDal.ContactItemList.FindAll(n => n.IsSelected);
                List<int> rowIdList = selected.FindAll(n => !n.IsDeleteData).Select(n => n.RowId).ToList();
                if (rowIdList.Count > 0)
                {
                    _dataDal.InsertRecoverData(rowIdList);
                }
                List<ContactModel> deletedList = selected.FindAll(n => n.IsDeleteData);
                if (deletedList.Count > 0)
                {
                    _dataDal.InsertRecovertDeletedData(deletedList);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert contact data Failed. Message:" + ex.ToString());
            }
            UpdateTargetManifest();
            return true;
        }

        /// <summary>
        /// Writes the selected contacts of ContactDelItemList as new rows, then puts the database
        /// back into the current backup.
        /// </summary>
        public override bool InsertDeletedDataToDataBase()
        {
            if (_dataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDAL is null.");
                return false;
            }
            if (string.IsNullOrEmpty(_currentBackupPath))
            {
                LogMessager.WriteInfo("Current backup path is null.");
                return false;
            }
            try
            {
                List<ContactModel> deletedList = _dataDal.ContactDelItemList.FindAll(n => n.IsSelected);
                if (deletedList.Count > 0)
                {
                    _dataDal.InsertRecovertDeletedData(deletedList);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Insert contact data Failed. Message:" + ex.ToString());
            }
            UpdateTargetManifest();
            return true;
        }

        /// <summary>
        /// Copies the working database over the current backup's, and records its new size and
        /// digest in the current backup's index.
        /// </summary>
        private void UpdateTargetManifest()
        {
            try
            {
                string currentDBPath = AbstractData.GetBackupFilePath(_currentBackupPath, _dataDal.dbKeyName, _dataDal.isOverTenVersion);
                string currentDBFolder = Path.GetDirectoryName(currentDBPath);
                if (Tools.TryCopyFile(_dataDal.dbPath, currentDBPath) != 0)
                {
                    LogMessager.WriteInfo("Copy contact database to current backup failed.");
                }
                if (_dataDal.isOverTenVersion)
                {
                    long fileSize;
                    byte[] hash;
                    UpdateManifestDBFile(currentDBFolder, _dataDal.dbKeyName, out fileSize, out hash);
                    _dataDal.UpdateManifestDB(_currentBackupPath, _dataDal.dbKeyName, fileSize, hash);
                }
                else
                {
                    UpdateTargetBackupItemMBDBFile(currentDBFolder, _dataDal.dbKeyName);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Update contact manifest failed. Message:" + ex.ToString());
            }
        }
    }
}
