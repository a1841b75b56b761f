/*
 * Tracks where recovered data is written and hands out unique file and folder paths inside it. One
 * shared instance, obtained through CreateInstence, holds three paths: the export root chosen by
 * the user, a timestamped transfer folder for the current run, and the current save folder for one
 * data type. ViewSetExportPath must be set before CreateRecoverExportPath, which must run before
 * CommonSaveFilePath reads SaveRecoveryPath. The attachment methods and CreateAppDirectPath either
 * nest a folder under the current save folder or start a fresh per-type folder. CleanCaches clears
 * all three paths, so the next run gets a new transfer folder.
 */
using System;
using System.IO;
using ToolsBag.SysLog;
using RecoveryBLL.RecoveryData;

namespace RecoveryBLL.Utility
{
    public class RecoveryCaches
    {
        /// <summary>
        /// Created on the first request and then shared by every caller.
        /// </summary>
        private static RecoveryCaches _instence;

        public static RecoveryCaches CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new RecoveryCaches();
                return _instence;
            }

            return _instence;
        }

        /// <summary>
        /// Folder that the next CommonSaveFilePath call writes into. CreateRecoverExportPath sets
        /// it, and the nesting attachment methods and CreateAppDirectPath move it deeper.
        /// </summary>
        public string SaveRecoveryPath{ get; set; }

        /// <summary>
        /// The user viewset recovery data path
        /// </summary>
        public string ViewSetExportPath{ get; set; }
        
        /// <summary>
        /// Timestamped folder for the current run. Later CreateRecoverExportPath calls reuse it as
        /// long as it still exists on disk.
        /// </summary>
        public string CurrTransferFolder { get; set; }

        /// <summary>
        /// Create file path
        /// </summary>
        /// <param name="folderPath">father folder path</param>
        /// <param name="fileName">flie name</param>
        /// <param name="suffix">suffix</param>
        /// <returns>create file path, if path is null or empty then return empty</returns>
        public string CreatFilePath(string folderPath, string fileName, string suffix, bool isFile)
        {
            string tempFileName = "";
            string correctFileName = "";
            string tempFilePath = "";

            if (string.IsNullOrEmpty(folderPath))
            {
                LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }

            //correct file name
            try
            {
                // Characters that are not allowed in file names are stripped, and a name that
                // strips down to nothing becomes Unknown.
                correctFileName = RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(fileName);
                if (string.IsNullOrEmpty(correctFileName))
                {
                    fileName = "Unknown";
                    tempFileName = fileName;
                }
                else
                {
                    tempFileName = correctFileName;
                }

                tempFilePath = Path.Combine(folderPath, tempFileName + suffix);
            }
            catch (Exception ex)
            {
                // If Path.Combine throws, the path is joined by hand with a backslash.
                tempFilePath = folderPath + "\\" + tempFileName + suffix;
                LogMessager.WriteInfo("Create File Path is Error. Exception:" + ex.Message);
            }

            int index = 1;

            // Appends -1, -2 and so on until the name is free. With isFile true only an existing
            // file counts as taken; with isFile false only an existing folder does. For example,
            // if SafariHistory.html exists the result is SafariHistory-1.html, and
            // SafariHistory-2.html if that exists too.
            while (true)
            {
                if (File.Exists(tempFilePath) & isFile)
                {
                    try
                    {
                        tempFileName = correctFileName + "-" + index;
                        tempFilePath = Path.Combine(folderPath, tempFileName + suffix);
                    }
                    catch
                    {
                        tempFileName = "Unknown" + "-" + index;
                        tempFilePath = Path.Combine(folderPath, tempFileName + suffix);
                    }
                    index++;
                }
                else if (Directory.Exists(tempFilePath) && !isFile)
                {
                    try
                    {
                        tempFileName = correctFileName + "-" + index;
                        tempFilePath = Path.Combine(folderPath, tempFileName + suffix);
                    }
                    catch (Exception)
                    {
                        tempFileName = "Unknown" + "-" + index;
                        tempFilePath = Path.Combine(folderPath, tempFileName + suffix);
                    }
                    index++;
                }
                else
                {
                    break;
                }
            }

            //is directory
            if (!Directory.Exists(tempFilePath) && !isFile)
            {
                Directory.CreateDirectory(tempFilePath);
            }

            return tempFilePath;
        }

        /// <summary>
        /// Create recovery folder method
        /// </summary>
        /// <param name="recoveryData">recovery data type enum</param>
        /// <returns>sucessed true, failed is false</returns>
        public bool CreateRecoverExportPath(RecoveryDataEnum recoveryData)
        {
            // Without a user export root, nothing is created and false is returned.
            if (string.IsNullOrEmpty(ViewSetExportPath))
            {
                return false;
            }

            // The transfer folder is made once per run, and later data types reuse it while it
            // exists on disk.
            if (string.IsNullOrEmpty(CurrTransferFolder) || !Directory.Exists(CurrTransferFolder))
            {
                // Fixed name of the top folder created under the user's export root.
                string backupFolder = "Primo iPhone Data Recovery";

                string backupFolderPath = Path.Combine(ViewSetExportPath, backupFolder);

                // Windows reserves AUX as a device name. This case-sensitive check rewrites every
                // Aux in the combined path, including any that occurs inside the user's export
                // root.
                if (backupFolderPath.Contains("Aux"))
                {
                    backupFolderPath = backupFolderPath.Replace("Aux", "Auxs");
                }

                if (!Directory.Exists(backupFolderPath))
                {
                    Directory.CreateDirectory(backupFolderPath);
                }

                // The timestamp has second resolution, so two runs in the same second would
                // produce the same folder name.
                string backupName = DateTime.Now.ToString("yyyyMMddHHmmss");

                CurrTransferFolder = Path.Combine(backupFolderPath, "RecoveryData" + "-" + backupName);
                if (Directory.Exists(CurrTransferFolder))
                {
                        // Re-reads the clock until the name changes, which can wait up to about a
                        // second when the folder already exists.
                        while (true)
                        {
                            if (!Directory.Exists(CurrTransferFolder))
                            {
                                break;
                            }

                            backupName = DateTime.Now.ToString("yyyyMMddHHmmss");

                            CurrTransferFolder = Path.Combine(backupFolderPath, "RecoveryData" + "-" + backupName);
                        }
                }

                if (CurrTransferFolder.Contains("Aux"))
                {
                    CurrTransferFolder = Path.Combine(backupFolderPath, Path.GetFileName(CurrTransferFolder).Replace("Aux", "Auxs"));
                }

                Directory.CreateDirectory(CurrTransferFolder);
            }

            // The per-type subfolder is named after the enum value, so
            // RecoveryDataEnum.SafariHistory gives a folder named SafariHistory.
            SaveRecoveryPath = Path.Combine(CurrTransferFolder, recoveryData.ToString());

            if (SaveRecoveryPath.Contains("Aux"))
            {
                SaveRecoveryPath = Path.Combine(CurrTransferFolder, recoveryData.ToString().Replace("Aux", "Auxs"));
            }

            if (!Directory.Exists(SaveRecoveryPath))
            {
                Directory.CreateDirectory(SaveRecoveryPath);
            }

            return true;
        }

        /// <summary>
        /// With isInSMS true, the attachment folder nests inside the current save folder and
        /// SaveRecoveryPath moves into it, so later saves go there until the path is set again.
        /// Otherwise the attachments get their own per-type folder under the transfer folder. The
        /// method returns true either way.
        /// </summary>
        public bool CreateSMSAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.MessageAttach.ToString());

                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                this.CreateRecoverExportPath(RecoveryDataEnum.MessageAttach);
            }

            return true;
        }

        /// <summary>
        /// Same nesting rule as CreateSMSAttachExportPath, using the WhatsAppAttach folder name.
        /// </summary>
        public bool CreateWhatsAppAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.WhatsAppAttach.ToString());

                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                this.CreateRecoverExportPath(RecoveryDataEnum.WhatsAppAttach);
            }

            return true;
        }

        /// <summary>
        /// Same nesting rule, using the LineAttach folder name.
        /// </summary>
        public bool CreateLineAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.LineAttach.ToString());

                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                this.CreateRecoverExportPath(RecoveryDataEnum.LineAttach);
            }

            return true;
        }
        /// <summary>
        /// Same nesting rule, using the KikAttach folder name.
        /// </summary>
        public bool CreateKikAttachExportPath(RecoveryDataEnum recoveryData, bool isInSMS)
        {
            if (isInSMS)
            {
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.KikAttach.ToString());

                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                this.CreateRecoverExportPath(RecoveryDataEnum.KikAttach);
            }

            return true;
        }

        /// <summary>
        /// Same nesting rule, with isInNote in the role of isInSMS and the NoteAttach folder name.
        /// </summary>
        public bool CreateNoteAttachExportPath(RecoveryDataEnum recoveryData, bool isInNote)
        {
            if (isInNote)
            {
                SaveRecoveryPath = Path.Combine(SaveRecoveryPath, RecoveryDataEnum.NoteAttach.ToString());
                if (!Directory.Exists(SaveRecoveryPath))
                {
                    Directory.CreateDirectory(SaveRecoveryPath);
                }
            }
            else
            {
                CreateRecoverExportPath(RecoveryDataEnum.NoteAttach);
            }

            return true;
        }

        /// <summary>
        /// Returns null when no save folder is set or the name is empty. Otherwise it returns a
        /// unique file or folder path inside SaveRecoveryPath.
        /// </summary>
        public string CommonSaveFilePath(string filename, string fileSuffix, bool isFile)
        {
            if (string.IsNullOrEmpty(SaveRecoveryPath))
            {
                LogMessager.WriteInfo("Save recovery data folder is null.");
                return null;
            }

            if (string.IsNullOrEmpty(filename))
            {
                LogMessager.WriteInfo("Save File Name is Null. source Name:" + filename);
                return null;
            }

            string tempfilePath = CreatFilePath(SaveRecoveryPath, filename, fileSuffix, isFile);

            if (string.IsNullOrEmpty(tempfilePath))
            {
                return null;
            }

            return tempfilePath;
        }

        /// <summary>
        /// Nests a folder under the current save folder and moves SaveRecoveryPath into it, so each
        /// call makes the path one level deeper.
        /// </summary>
        public string CreateAppDirectPath(string directName)
        {
            if (string.IsNullOrEmpty(SaveRecoveryPath))
            {
                return null;
            }

            if (string.IsNullOrEmpty(directName))
            {
                return null;
            }

            SaveRecoveryPath = Path.Combine(SaveRecoveryPath, directName);
            if (!Directory.Exists(SaveRecoveryPath))
            {
                Directory.CreateDirectory(SaveRecoveryPath); 
            }
            return SaveRecoveryPath;
        }

        /// <summary>
        /// After this, CreateRecoverExportPath returns false until ViewSetExportPath is set again,
        /// and then it creates a new transfer folder.
        /// </summary>
        public void CleanCaches()
        {
            SaveRecoveryPath = null;
            ViewSetExportPath = null;
            CurrTransferFolder = null;
        }
    }
}
