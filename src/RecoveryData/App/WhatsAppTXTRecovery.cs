/*
 * Turns a WhatsApp chat session into tab-separated text lines for a plain-text export.
 * GetWFileName builds a file name from the chat name through RecoveryHelp.CorrectFileName.
 * CreateWDataContent builds the lines in order: a heading with the chat and its contacts, a dashed
 * rule, a column title row, then one row per message. Each message's timestamp goes through
 * FormatDate and then the inherited ConvertContent. The IRecoveryTXT members supply the item name
 * and file heading, and the base-class DataBaseModel overrides return null.
 */
using RecoveryBLL.Interface;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using System;
using System.Collections.Generic;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
    class WhatsAppTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        public string GetRecoveryItemName()
        {
            string recoveryTitle = "";
            // Every case, default included, yields "Message", so the title is the same whatever
            // Culture holds.
            switch (Culture)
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
            List<string> strList = new List<string>();
            strList.Add("-------------------------------------------------------------------------------------------------------------------");
            // The dashed rule always comes first, and every culture case adds the same column
            // heading after it.
            switch (Culture)
            {
                case "en-US":
                    strList.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    strList.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    strList.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    strList.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    strList.Add("Title\tDate\tContent");
                    break;
                default:
                    strList.Add("Title\tDate\tContent");
                    break;
            }
            return strList;
        }

        public string GetWFileName(ChatSessionModel model)
        {
            return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(model.ChatName);
        }

        public List<string> CreateWDataContent(ChatSessionModel model)
        {
            // A null model short-circuits before MsgModelList is read; a null model or a null
            // message list is logged and yields null rather than an empty list.
            List<WAMessageModel> waList = model == null ? null : model.MsgModelList;
            if (model == null || waList == null)
            {
                LogMessager.WriteInfo("Create WhatsApp Content is Null!");
                return null;
            }
            List<string> returnList = new List<string>();
            // The heading takes the form ChatName:[ContactNames].
            returnList.Add(model.ChatName + ":[" + model.ContactNames + "]");
            returnList.Add("-------------------------------------------------------------------------------------------------------------------");
            string titleLine = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            returnList.Add(titleLine);
            foreach (var item in waList)
            {
                // A zero or unconvertible timestamp comes back from FormatDate as an empty string
                // before ConvertContent runs.
                string date = ConvertContent(FormatDate((long)item.MsgSentDate));
                // Only IsFromMe equal to 1 counts as Sent; 0 or any other value is labelled Read.
                string type = (item.IsFromMe == 1) ? "Sent" : "Read";
                string msg = item.MsgText;
                returnList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", date, type, msg));
            }
            return returnList;
        }

        /// <summary>
        /// Treats the value as seconds since 2001 and writes the date and time, for example
        /// "2015-03-02 14:05:06".
        /// </summary>
        private string FormatDate(long date)
        {
            string retDate = "";
            try
            {
                // Zero means no date and leaves the empty string; the value is cast to uint for
                // conversion, and any exception is swallowed, which also leaves the empty string.
                if (date != 0)
                {
                    retDate = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception)
            {
            }
            return retDate;
        }

        /// <summary>
        /// The DataBaseModel overrides return null; this class builds its content through
        /// GetWFileName and CreateWDataContent, which take a ChatSessionModel.
        /// </summary>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {
            return null;
        }

        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            return null;
        }
    }
}
