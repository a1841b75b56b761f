/*
 * Recovers contacts either back into a device backup or out to files on disk, as chosen by the
 * format passed to the constructor. The two device formats hand the contact data layer to a
 * ContactDeviceRecovery and copy its success counts. Every other format first gathers the selected
 * current and deleted contacts, then writes them as one CSV file or as one VCF file per contact.
 * Both export loops pause through CheckSuspendThread, stop on IsSkip and raise a count-based
 * progress event per contact, so TotalCount must be set before they run.
 */
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using RecoveryBLL.Utility;
using RecoveryBLL.RecoveryData.Contact;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData
{
    public class ContactRecovery : RecoveryBase
    {
        private bool _isSync2Outlook = false;
        public bool IsSync2Outlook 
        {
            get { return _isSync2Outlook; }
            set { _isSync2Outlook = value; }
        }

        /// <summary>
        /// Starts as VCF, but the constructor always overwrites it; StartRecoveryData branches on
        /// it once per run.
        /// </summary>
        private RecoveryFormat _recoveryFormat = RecoveryFormat.VCF;

        public ContactRecovery(AbstractData abstractData,RecoveryFormat recoveryFormat)
            : base(abstractData)
        {
            _recoveryFormat = recoveryFormat;
        }

        public override bool  StartRecoveryData()
        {
            LogMessager.WriteInfo("-------Start Recovery Contact--------");
            // Resets per-run progress so that a reused instance starts its count-based progress
            // from zero.
            CurrCount = 0;

            bool result = false;
            // The merge branch needs both the source and the current backup path; the deleted-data
            // branch below needs only the current one.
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
                // The cast requires the data object given to the constructor to be a
                // ContactDataDAL; success is read back from that object's own counters after the
                // merge.
                ContactDataDAL contactData = (ContactDataDAL)RecoverDataDal;
                ContactDeviceRecovery contactDeviceRecovery = new ContactDeviceRecovery(contactData, SourceBackupPath, CurrentBackupPath);
                result = contactDeviceRecovery.MergeInsertDataToDataBase();

                SuccessCount = contactData.SuccessCount + contactData.DelSuccessCount;
                LogMessager.WriteInfo("insert Contact data complete! result:" + result);
                return result;
            }
            if (_recoveryFormat == RecoveryFormat.DDTDevice)
            {
                if (string.IsNullOrEmpty(CurrentBackupPath))
                {
                    return false;
                }
                ContactDataDAL contactData = (ContactDataDAL)RecoverDataDal;
                ContactDeviceRecovery contactDeviceRecovery = new ContactDeviceRecovery(contactData, SourceBackupPath, CurrentBackupPath);
                result = contactDeviceRecovery.InsertDeletedDataToDataBase();
                SuccessCount = contactData.SuccessCount + contactData.DelSuccessCount;
                LogMessager.WriteInfo("insert deleted Contact data complete! result:" + result);
                return result;
            }
            // Export formats read from the source backup, so an empty source path ends the run
            // before any export folder is created.
            if (string.IsNullOrEmpty(SourceBackupPath))
            {
                return false;
            }
            if (!RecoveryCaches.CreateInstence().CreateRecoverExportPath(RecoveryDataEnum.Contact))
            {
                return false;
            }
            List<ContactModel> contactList = GetRecoverContactData();
            if (contactList == null || contactList.Count == 0)
            {
                LogMessager.WriteInfo("Recovery contact data is null.");
                return false;
            }
            TotalCount = contactList.Count;
            // Only VCF and CSV are handled here; any other format leaves result false and writes
            // nothing.
            switch (_recoveryFormat)
            {
                case RecoveryFormat.VCF:
                    result = CreateVcfMethod(contactList);
                    break;
                case RecoveryFormat.CSV:
                    result = CreateCsvMethod(contactList);
                    break;
                
            }
            LogMessager.WriteInfo("-------Recovery contact end--------");
            return result;
        }

        /// <summary>
        /// Collects the selected contacts into a new list, those from the current list first and
        /// then those from the deleted list. It returns null only when no data object was given,
        /// and an empty list when nothing is selected.
        /// </summary>
        private List<ContactModel> GetRecoverContactData()
        {
            if (RecoverDataDal == null)
            {
                LogMessager.WriteInfo("ContactDataDal is null.");
                return null;
            }

            List<ContactModel> recoverContactList = new List<ContactModel>();

            ContactDataDAL contactDataDal = (ContactDataDAL)this.RecoverDataDal;
            if (contactDataDal.ContactItemList != null)
            {
                List<ContactModel> modelList = contactDataDal.ContactItemList.FindAll(n => n.IsSelected == true);
                if (modelList != null)
                {
                    recoverContactList.AddRange(modelList);
                }
            }

            if (contactDataDal.ContactDelItemList != null)
            {
                List<ContactModel> delModelList = contactDataDal.ContactDelItemList.FindAll(n => n.IsSelected == true);
                if (delModelList != null)
                {
                    recoverContactList.AddRange(delModelList);
                }
            }
            return recoverContactList;
        }

        /// <summary>
        /// Builds the whole CSV in memory as a header line followed by each contact's rows, then
        /// writes it in a single save. SuccessCount grows once per contact processed, so with 10
        /// contacts and a skip after 6, a successful save leaves SuccessCount 6 and FailureCount 4;
        /// a failed save instead marks all 10 as failures.
        /// </summary>
        private bool CreateCsvMethod(List<ContactModel> contactList)
        {
            ContactCSVRecovery csvRecovery = new ContactCSVRecovery();
            const string extensionName = ".csv";
            csvRecovery.Culture = Culture;
            string csvFilePath = RecoveryCaches.CreateInstence().CommonSaveFilePath("Contact", extensionName, true);
            if (string.IsNullOrEmpty(csvFilePath))
            {
                LogMessager.WriteInfo("Create file path is failed.");
                return false;
            }
            List<string> contentList = new List<string>(); 

            string headerData = csvRecovery.CreateCSVFileHeadData();
            contentList.Add(headerData);

            foreach (var contactModel in contactList)
            {
                CheckSuspendThread();
                // A skip ends the loop, but the rows gathered so far are still saved below.
                if (IsSkip)
                {
                    break;
                }
                List<string> outLookData = csvRecovery.CreateDataContent(contactModel);
                if (outLookData != null && outLookData.Count > 0)
                {
                    contentList.AddRange(outLookData);
                }
                CurrCount++;
                //每条记录都发送进度信号量
                OnRecoveryCountProgress();
                SuccessCount++;
            }

            if (contentList == null || contentList.Count == 0)
            {
                LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                return false;
            }
            int result = RecoveryHelp.CommonSaveDataToFile(csvFilePath, contentList);
            // A result of -39 also raises the disk-space event before the counts are reset.
            if (result != 0)
            {
                if (result == -39)
                {
                    OnDiskSpaceException();
                }
                FailureCount = Convert.ToInt32(TotalCount);
                SuccessCount = 0;
                LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
            }
            else
            {
                FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            }
            contentList.Clear();
            contentList = null;
            // Returns false when the save failed.
            return result == 0;
        }

        /// <summary>
        /// Writes one file per contact, named from the contact or "Unknown" when no name comes
        /// back. Progress advances before the path and content are built, so a contact whose path,
        /// content or save fails still moves the bar and ends up in FailureCount as TotalCount
        /// minus SuccessCount. For example, with 5 contacts and one failed save, SuccessCount is 4
        /// and FailureCount is 1. The method returns true in every case.
        /// </summary>
        private bool CreateVcfMethod(List<ContactModel> contactList)
        {
            ContactVCFRecovery vcFRecovery = new ContactVCFRecovery();
            const string extensionName = ".vcf";
            vcFRecovery.Culture = Culture;
            RecoveryCaches recoveryCaches = RecoveryCaches.CreateInstence();
            foreach (var contactModel in contactList)
            {
                CheckSuspendThread();
                if (IsSkip)
                {
                    break;
                }
                string contactName = vcFRecovery.GetFileName(contactModel);
                if (string.IsNullOrEmpty(contactName))
                {
                    contactName = "Unknown";
                }
                CurrCount++;
                //每条记录都发送进度信号量
                OnRecoveryCountProgress();
                string vcfFilePath = recoveryCaches.CommonSaveFilePath(contactName, extensionName, true);
                if (string.IsNullOrEmpty(vcfFilePath))
                {
                    LogMessager.WriteInfo("Create file path is failed.");
                    continue;
                }

                List<string> outLookData = vcFRecovery.CreateDataContent(contactModel);
                if (outLookData == null)
                {
                    LogMessager.WriteInfo(string.Format("create {0} data is failed.", _recoveryFormat.ToString()));
                    continue;
                }
                int result = RecoveryHelp.CommonSaveDataToFile(vcfFilePath, outLookData,false);
                if (result != 0)
                {
                    // This result stops the whole loop after raising the disk-space event; any
                    // other non-zero result only logs and moves on to the next contact.
                    if (result == -39)
                    {
                        OnDiskSpaceException();
                        break;
                    }
                    LogMessager.WriteInfo(string.Format("save {0} file failed.", _recoveryFormat.ToString()));
                }
                else
                {
                    SuccessCount++;
                }
                outLookData.Clear();
                outLookData = null;
            }
            FailureCount = Convert.ToInt32(TotalCount) - SuccessCount;
            return true;
        }

        public override void CleanCachesData()
        {
        }
    }
}
