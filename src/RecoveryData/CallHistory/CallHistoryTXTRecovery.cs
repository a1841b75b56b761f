/*
 * Turns one call-history record into a block of text lines. The block holds a name line from
 * GetFileName, a dashed rule and a tab-separated header from CreateTxtFileHeadData, the record's
 * values in the same column order, and two trailing line-break entries. Each call to
 * CreateDataContent repeats the rule and the header, so the blocks for several records can be
 * written one after another.
 */
using System.Collections.Generic;
using ToolsBag.Tool;
using SqliteDAO.Model;
using System.IO;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    class CallHistoryTXTRecovery : DetailBaseRecovery, Interface.IRecoveryTXT
    {
        #region TXT内容
        /// <summary>
        /// 获取当前通话记录项目的名称。
        /// </summary>
        /// <returns>项目名称。</returns>
        public string GetRecoveryItemName()
        {
            string recoveryName = "";
            // Every case returns "CallHistory", whatever the Culture.
            switch (Culture)
            {
                case RecLanguage.En_US:
                    recoveryName = "CallHistory";
                    break;
                case RecLanguage.De_DE:
                    recoveryName = "CallHistory";
                    break;
                case RecLanguage.Ja_JP:
                    recoveryName = "CallHistory";
                    break;
                case RecLanguage.Fr_FR:
                    recoveryName = "CallHistory";
                    break;
                case RecLanguage.Sp_SP:
                    recoveryName = "CallHistory";
                    break;
                default:
                    recoveryName = "CallHistory";
                    break;
            }
            return recoveryName;
        }
        #region 代码块区
        /// <summary>
        /// Create txt file head data
        /// </summary>
        /// <returns>List head data</returns>
        public List<string> CreateTxtFileHeadData()
        {
            List<string> headTextData = new List<string>();
            // The dashed rule is the first line of every header block, so it separates each
            // record's block from its name line.
            headTextData.Add("-------------------------------------------------------------------------------------------------------------------");
            // Every culture case adds the same header: Number, Type, Call Time and Duration
            // separated by tabs. CreateDataContent writes its values in this same order.
            switch (Culture)
            {
                case RecLanguage.En_US:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
                case RecLanguage.De_DE:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
                case RecLanguage.Ja_JP:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
                case RecLanguage.Fr_FR:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
                case RecLanguage.Sp_SP:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
                default:
                    headTextData.Add("Number\tType\tCall Time\tDuration");
                    break;
            }
            return headTextData;
        }
        /// <summary>
        /// Get file name
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>File name or empty</returns>
        public override string GetFileName(DataBaseModel model)
        {
            // The cast throws InvalidCastException for a model that is not a CallHistoryModel.
            CallHistoryModel cm = (CallHistoryModel)model;
            // The contact name is preferred. A null or empty name falls back to the address, and
            // either value goes through CorrectFileName.
            if (string.IsNullOrEmpty(cm.Name))
            {
                return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(cm.Address);
            }
            else
            {
                return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(cm.Name);
            }
        }
        /// <summary>
        /// Create data content
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>List data content</returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            CallHistoryModel callmodel = (CallHistoryModel)model;
            List<string> list = new List<string>();
            // The block's first line repeats the name GetFileName gives, so each record's block is
            // labelled by contact name or address.
            list.Add(GetFileName(model));
            //组建标题数据
            list.AddRange(CreateTxtFileHeadData());
            //组建Data内容
            list.Add(ConvertContent(callmodel.Address) + "\t" + ConvertContent(callmodel.CallingType.ToString()) +
                "\t" + ConvertContent(callmodel.DateText) + "\t" +
                ConvertContent(callmodel.DurationText));
            // After the data row come two "\r\n" entries, which end this record's block. For
            // example, Address "555" and DurationText "0:30" give a data row of 555, the calling
            // type, the date text and 0:30 joined by tabs.
            list.Add("\r\n");
            list.Add("\r\n");
            return list;
        }
        #endregion
        #endregion
    }
}
