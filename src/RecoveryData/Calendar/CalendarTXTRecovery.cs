/*
 * Builds plain-text exports for calendar or reminder records. Each record becomes a block that
 * repeats a divider line and a tab-separated column header before one row of eight fields. The
 * flag passed to the only constructor changes only the item name; the row layout and the
 * CalendarModel cast are the same in both modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RecoveryBLL.Interface;
using SqliteDAO.Model;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.Calendar
{
    /// <summary>
    /// 日历恢复到txt 文件
    /// </summary>
    class CalendarTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// True 日历恢复到txt
        /// False 提醒事项恢复到txt
        /// </summary>
        private bool IsCalendar;
        /// <summary>
        /// There is no parameterless constructor, so every instance states which kind of record it
        /// names.
        /// </summary>
        public CalendarTXTRecovery(bool isCalendar)
        {
            this.IsCalendar = isCalendar;

        }

        /// <summary>
        /// 获取恢复项名称 【Calendar or Reminder】
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            string recoveryName = "";
            // Every culture branch gives the same English word and only IsCalendar changes the
            // result, e.g. false gives "Reminder".
            switch (Culture)
            {
                case "en-US":
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "de-DE":
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "ja-JP":
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "fr-FR":
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case "sp-SP":
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                default:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
            }
            return recoveryName;
        }

        public List<string> CreateTxtFileHeadData()
        {
            // Four pieces: a divider, a carriage return, the header, and another carriage return.
            // Joined without separators, as CreateDataContent does, they read divider\rheader\r.
            List<string> headData = new List<string>();
            headData.Add("-------------------------------------------------------------------------------------------------------------------");
            headData.Add("\r");
            // Each branch adds the same eight tab-separated column names, in the order
            // CreateDataContent writes the fields.
            switch (Culture)
            {
                case "en-US":
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "de-DE":
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "ja-JP":
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "fr-FR":
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                case "sp-SP":
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
                default:
                    headData.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tCreate Date\tStart Time\tEnd Time");
                    break;
            }
            headData.Add("\r");
            return headData;
        }

        /// <summary>
        /// 获取恢复文件名
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            CalendarModel calendarModel = (CalendarModel)model;

            // Null or empty summaries become "Unknown", and any other summary goes through
            // CorrectFileName before use.
            if (String.IsNullOrEmpty(calendarModel.Summary))
            {
                return "Unknown";
            }
            else
            {
                return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(calendarModel.Summary);
            }
        }
        /// <summary>
        /// 创建要写入恢复文件的数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The cast holds for reminders too, so both modes expect CalendarModel records, and
            // another type throws InvalidCastException.
            CalendarModel calModel = (CalendarModel)model;
            List<string> resultList = new List<string>();
            StringBuilder builder = new StringBuilder();
            // The header is rebuilt and prepended for each record, so every block carries its own
            // divider and header.
            foreach (string item in CreateTxtFileHeadData())
            {
                builder.Append(item);
            }
            builder.Append(ConvertContent(calModel.Summary));
            builder.Append("\t");
            builder.Append(ConvertContent(calModel.Description));
            builder.Append("\t");

            builder.Append(ConvertContent(calModel.Location));
            builder.Append("\t");
            builder.Append(ConvertContent(calModel.Url));
            builder.Append("\t");
            // AllDay is appended in its own text form and skips ConvertContent, unlike the other
            // seven fields.
            builder.Append(calModel.AllDay);
            builder.Append("\t");
            builder.Append(ConvertContent(calModel.CreationDateText));
            builder.Append("\t");

            builder.Append(ConvertContent(calModel.StartTimeText));
            builder.Append("\t");

            builder.Append(ConvertContent(calModel.EndTimeText));

            // Two CRLF pairs end the row, leaving a blank line before the next block, and the list
            // always holds a single string.
            builder.Append("\r\n");
            builder.Append("\r\n");
            resultList.Add(builder.ToString());
            return resultList;
        }
    }
}
