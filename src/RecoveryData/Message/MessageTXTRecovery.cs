/*
 * Writes an SMSChatModel conversation as tab-separated plain text lines. CreateTxtFileHeadData
 * gives a separator and a column heading. CreateDataContent gives the contact line, a second
 * heading and one line per message, with the message type derived from the sent and read flags.
 * Text labels are chosen by the Culture value, and every listed culture currently yields the same
 * English text.
 */
using System;
using System.Collections.Generic;
using RecoveryBLL.Interface;
using SqliteDAO.Model;


namespace RecoveryBLL.RecoveryData.Message
{
    class MessageTXTRecovery:DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// get recovery item name
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            // Every case, including unknown cultures through default, returns "Message".
            string name = "";
            switch (Culture)
            {
                case "en-US":
                    name = "Message";
                    break;
                case "de-DE":
                    name = "Message";
                    break;
                case "ja-JP":
                    name = "Message";
                    break;
                case "fr-FR":
                    name = "Message";
                    break;
                case "sp-SP":
                    name = "Message";
                    break;
                default:
                    name = "Message";
                    break;
            }
            return name;
        }

        /// <summary>
        /// create txt file head data
        /// </summary>
        /// <returns></returns>
        public List<string> CreateTxtFileHeadData()
        {
            // A dashed separator followed by tab-separated column names.
            List<string> headDataList = new List<string>();
            headDataList.Add("-------------------------------------------------------------------------------------------------------------------");
            switch (Culture)
            {
                case "en-US":
                    headDataList.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    headDataList.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    headDataList.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    headDataList.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    headDataList.Add("Title\tDate\tContent");
                    break;
                default:
                    headDataList.Add("Title\tDate\tContent");
                    break;
            }
           
            return headDataList;
        }


        /// <summary>
        /// get file name
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            // Same naming rule as the HTML output: the corrected contact name.
            return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(((SMSChatModel)model).ContactName);
        }

        /// <summary>
        /// create data content
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // A null model casts to null without throwing. It is then caught by the check below,
            // logged, and null is returned.
            SMSChatModel smsChatModel = (SMSChatModel)model;
            List<MessageModel> messageModelList = smsChatModel != null ? smsChatModel.MsgModelList : null;

            if (smsChatModel == null || messageModelList == null)
            {
                ToolsBag.SysLog.LogMessager.WriteInfo("Create SMS Content is Null!");
                return null;
            }
            List<string> bodyDataList = new List<string>();
            // First line names the conversation, e.g. "Name:[identifier]", followed by a
            // separator.
            bodyDataList.Add(string.Format("{0}:[{1}]", smsChatModel.ContactName, smsChatModel.ChatIdentifier));
            bodyDataList.Add("-------------------------------------------------------------------------------------------------------------------");

            // Tabs and padding spaces roughly line up the Date, Type and Message columns with the
            // rows written below.
            string title = string.Format("{0}\t\t        {1}\t\t\t{2}\t\t\t\t\t\t", "Date", "Type", "Message");
            bodyDataList.Add(title);

            foreach(MessageModel messageModel in messageModelList)
            {
                string date = ConvertContent(messageModel.MsgDateText);
                // A message marked sent is shown as "Sent"; a received one as "Read" or "Unread".
                string type = messageModel.IsSent != 0 ? "Sent" : (messageModel.IsRead == 0 ? "Unread" : "Read");
                string sms = messageModel.MsgText;
                // The message text is written as-is, so tabs or line breaks inside it can shift or
                // split the row.
                bodyDataList.Add(string.Format("{0}\t\t{1}\t\t\t{2}\t\t\t\t\t\t", date, type, sms));
            }
            return bodyDataList;
        }
    }
}
