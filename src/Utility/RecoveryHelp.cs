/*
 * Static helpers for file output. CorrectFileName strips characters that cannot appear in Windows
 * file names. CommonSaveDataToFile writes a list of lines to a new file and reports the outcome as
 * an integer code: 0 for success, -1 for a null or empty list, -39 for an IO error whose
 * HResultPublic value is 112, and -10 for any other failure. The recovery writers check for -39 to
 * raise their disk-space event.
 */
namespace RecoveryBLL.Utility
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using ToolsBag.SysLog;
    using ToolsBag.Tool;

    #endregion

    public static class RecoveryHelp
    {
        /// <summary>
        ///     fix, correct file name that not allow string
        /// </summary>
        /// <param name="fileName">
        ///     file name
        /// </param>
        /// <returns>
        ///     correcting like string "name" not allow, result is name
        /// </returns>
        public static string CorrectFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }

            //delete [\\\\/\\:\\*\\?\\\"\\<\\>\\|] characters
            string cleanedName = Regex.Replace(fileName, @"[\\/\\:\\*\\?\\""\\<\\>\\|\u0000-\u001F]", "");

            StringBuilder stringBuilder = new StringBuilder();

            //fiter unvisible characters
            for (int i = 0; i < cleanedName.Length; i++) //used character
            {
                int ascii = cleanedName[i];
                if (ascii > 31 || ascii == 9)
                {
                    stringBuilder.Append(cleanedName[i]);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// This overload always writes UTF-8 with encoding set explicitly.
        /// </summary>
        public static int CommonSaveDataToFile(string savePath, List<string> DataList)
        {
            return RecoveryHelp.SaveDatatoFile(savePath, DataList, true);
        }

        public static int CommonSaveDataToFile(string savePath, List<string> DataList, bool isUTF8)
        {
            return RecoveryHelp.SaveDatatoFile(savePath, DataList, isUTF8);
        }

        /// <summary>
        /// Opens with FileMode.CreateNew, so if a file already exists at savePath the open fails
        /// and -10 is returned instead of overwriting it.
        /// </summary>
        private static int SaveDatatoFile(string savePath, List<string> DataList, bool isUTF8)
        {
            if (DataList == null || DataList.Count == 0)
            {
                return -1;
            }

            int retValue = 0;
            FileStream fileStream = null;
            try
            {
                //New FileStream
                fileStream = new FileStream(savePath, FileMode.CreateNew, FileAccess.ReadWrite);
            }
            catch (IOException ex)
            {
                if (Tools.HResultPublic(ex) == 112)
                {
                    retValue = -39;
                }
                else
                {
                    retValue = -10;
                }

                LogMessager.WriteInfo("Recovery IoException:" + ex.Message + "\r\n" + "StackTrace:" + ex.StackTrace);
                return retValue;
            }
            catch (Exception ex)
            {
                fileStream = null;
                retValue = -10;
                LogMessager.WriteInfo("Recovery Exception:" + ex.Message + "\r\n" + "StackTrace:" + ex.StackTrace);
                return retValue;
            }

            StreamWriter streamWriter = null;
            try
            {
                if (isUTF8)
                {
                    // Encoding.UTF8 makes the writer emit a byte order mark, while the plain
                    // StreamWriter writes UTF-8 without one.
                    streamWriter = new StreamWriter(fileStream, Encoding.UTF8);
                }
                else
                {
                    streamWriter = new StreamWriter(fileStream);
                }

                //data stream to writer
                foreach (string line in DataList)
                {
                    streamWriter.WriteLine(line);
                }
                
                if (streamWriter != null)
                {
                    streamWriter.Close();   
                }

                retValue = 0;
            }
            catch (IOException ioWriterEx)
            {
                if (Tools.HResultPublic(ioWriterEx) == 112)
                {
                    retValue = -39;
                }
                else
                {
                    retValue = -10;
                }

                LogMessager.WriteInfo("Recovery Writer IOException:" + ioWriterEx.Message + "\r\nStackTrace:" +
                                      ioWriterEx.StackTrace);

            }
            catch (Exception exWriter)
            {
                retValue = -10;
                LogMessager.WriteInfo("Recovery Writer Exception:" + exWriter.Message + "\r\nStackTrace:" +
                                      exWriter.StackTrace);
            }
            finally
            {
                // The file stream is closed whether or not writing succeeded.
                if (fileStream != null)
                {
                    fileStream.Close();   
                }
            }
            // Once the file has opened, the caller's list is emptied whether writing succeeded or
            // failed. A failed open returns early and leaves the list as it was.
            DataList.Clear();
            DataList = null;

            return retValue;
        }
    }
}
