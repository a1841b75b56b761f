using System;
using SqliteDAO.DeviceData;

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

        public override bool MergeInsertDataToDataBase()
        {
            throw new NotImplementedException();
        }

        public override bool InsertDeletedDataToDataBase()
        {
            throw new NotImplementedException();
        }
    }
}
