/*
 * Turns a Line chat into the plain text lines that LineRecovery saves as one .txt file per chat.
 * Each chat yields a title line, a separator, a column header and one tab-separated row per
 * message. A row holds a formatted date, a "Read" or "Sent" category and the message text. The
 * culture switches for the item name and file header produce the same English strings for every
 * culture.
 */
using RecoveryBLL.Interface;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
    class LineTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        #region IRecoveryTXT 成员

        public string GetRecoveryItemName()
        {
            // Every case, including default, returns "Message", so Culture has no effect on the
            // result.
            string recoveryTitle = "";
            switch (this.Culture)
            {
                case "en-US":
                    recoveryTitle = "Message";
                    break;
                case "de-DE":
                    recoveryTitle = "Message";
                    break;
                case "ja-JP":
                    recoveryTitle = "Message";
                    break;
                case "fr-FR":
                    recoveryTitle = "Message";
                    break;
                case "sp-SP":
                    recoveryTitle = "Message";
                    break;
                default:
                    recoveryTitle = "Message";
                    break;
            }
            return recoveryTitle;
        }

        public List<string> CreateTxtFileHeadData()
        {
            List<string> list = new List<string>();
            list.Add("-------------------------------------------------------------------------------------------------------------------");
            switch (this.Culture)
            {
                case "en-US":
                    list.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    list.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    list.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    list.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    list.Add("Title\tDate\tContent");
                    break;
                default:
                    list.Add("Title\tDate\tContent");
                    break;
            }
            return list;
        }

        public string GetLineFileName(LineChatModel model)
        {
            // ZNAME is corrected into a file name; when the result is empty, LineRecovery
            // substitutes "Unknown".
            return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(model.ZNAME);
        }

        public List<string> CreateWDataContent(LineChatModel model)
        {
            // A null result signals the caller to log and skip this chat, so no file is written
            // for it.
            List<LineMessageModel> lineMSGList = null == model ? null : model.MsgModelList;
            if (null == model || null == lineMSGList)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Create Line Content is Null!");
                return null;
            }
            List<string> list = new List<string>();
            list.Add(model.ZNAME+":["+model.ZNAME+"]");
            list.Add("-------------------------------------------------------------------------------------------------------------------");
            string tempStr = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            list.Add(tempStr);
            foreach (LineMessageModel message in lineMSGList)
            {
                string date = ConvertContent(FormatDate(message.ZTimeStamp));
                bool isRead = false;
                // A row is labelled "Read" when ZSender is positive or ZSendStatus is 0; every
                // other message is labelled "Sent".
                if (message.ZSender > 0 || message.ZSendStatus == 0)
                {
                    isRead = true;
                }
                string category = isRead ? "Read" : "Sent";
                string messageText = message.MsgText;
                list.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", date, category, messageText));
            }
            return list;
        }
        /// <summary>
        /// Chooses a timestamp conversion by the digit length of the value. Lengths over 13 are
        /// divided by ten to the power of the excess length; lengths 11 to 13 go to
        /// TempGetDateTimeFromTimeStamp1970. Shorter values starting with "1", such as 1500000000,
        /// go to GetDateTimeFromTimeStamp1970, and others, such as 500000000, go to
        /// GetDateTimeFromTimeStamp2001.
        /// </summary>
        private string FormatDate(double date)
        {
            string dateTimeStr = "";
            try
            {
                // A zero timestamp is never converted, so it shows as the current time.
                DateTime tmpTime = DateTime.Now;
                if (date != 0)
                {
                    if (Math.Abs(date).ToString().Length > 13)
                    {
                        int len = (date.ToString().Length - 13);
                        // len:13  add 10^len
                        string temp = "1";
                        for (int i = 0; i < len; i++)
                        {
                            temp = temp + "0";
                        }
                        tmpTime = CommonTool.TempGetDateTimeFromTimeStamp1970(date / Convert.ToInt32(temp));
                    }
                    else if (Math.Abs(date).ToString().Length > 13 || Math.Abs(date).ToString().Length > 10)
                    {
                        tmpTime = CommonTool.TempGetDateTimeFromTimeStamp1970(date);
                    }
                    else if (Math.Abs(date).ToString().StartsWith("1"))
                    {
                        tmpTime = CommonTool.GetDateTimeFromTimeStamp1970(date);
                    }
                    else
                    {
                        tmpTime = CommonTool.GetDateTimeFromTimeStamp2001(date);
                    }
                }
                // Any conversion exception is swallowed and yields an empty date string instead of
                // stopping the export.
                dateTimeStr = tmpTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception)
            {
            }
            return dateTimeStr;
        }
        /// <summary>
        /// Returns null because this class does not use the DataBaseModel path; Line chats are
        /// named through GetLineFileName.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            return null;
        }

        /// <summary>
        /// Returns null for the same reason; content for Line chats comes from CreateWDataContent.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            return null;
        }

        #endregion
    }
}
