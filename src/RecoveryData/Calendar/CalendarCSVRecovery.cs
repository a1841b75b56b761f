/*
 * Turns calendar or reminder records into CSV output. CreateCSVFileHeadData supplies the header
 * row, CreateDataContent turns one record into one matching data row, and GetFileName derives a
 * name from the record's summary. The IsCalendar flag is fixed at construction and only changes
 * the item name returned by GetRecoveryItemName. The header and the data row carry the same eight
 * columns in the same order, so a column added to one must be added to the other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsBag.Tool;
using SqliteDAO.Model;
using System.IO;

namespace RecoveryBLL.RecoveryData.Calendar
{
    class CalendarCSVRecovery : DetailBaseRecovery,Interface.IRecoveryCSV
    {
        /// <summary>
        /// Is calendar recovery function
        /// </summary>
        private bool IsCalendar;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isCalendar">True for calendar, false for reminder.</param>
        public CalendarCSVRecovery(bool isCalendar)
        {
            // Set once here and never changed. True selects the item name "Calendar" and false
            // selects "Reminder".
            IsCalendar = isCalendar;
        }
        #region CSV代码块
        /// <summary>
        /// Create csv file head data
        /// </summary>
        /// <returns>List head data</returns>
        public string CreateCSVFileHeadData()
        {
            string headdata = "";
            // Every culture case, including default, yields the same eight-column header, so the
            // header does not vary with Culture. Its column order must match the order in which
            // CreateDataContent writes fields.
            switch (Culture)
            {
                case RecLanguage.En_US:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case RecLanguage.De_DE:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case RecLanguage.Ja_JP:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case RecLanguage.Fr_FR:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                case RecLanguage.Sp_SP:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
                default:
                    headdata = "Summary,Description,Location,Url,IsAllday,Create Date,Start Time,End Time";
                    break;
            }
            return headdata;
        }
        /// <summary>
        /// 获取当前日历或提醒事项项目的名称。
        /// </summary>
        /// <returns>项目名称。</returns>
        public string GetRecoveryItemName()
        {
            string recoveryName = "";
            // Every case gives the same result, so only IsCalendar decides between "Calendar" and
            // "Reminder".
            switch (Culture)
            {
                case RecLanguage.En_US:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case RecLanguage.De_DE:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case RecLanguage.Ja_JP:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case RecLanguage.Fr_FR:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                case RecLanguage.Sp_SP:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
                default:
                    recoveryName = IsCalendar ? "Calendar" : "Reminder";
                    break;
            }
            return recoveryName;
        }
        /// <summary>
        /// Get file name
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>File name or empty</returns>
        public override string GetFileName(DataBaseModel model)
        {
            // The cast throws InvalidCastException if the model is not a CalendarModel.
            CalendarModel cm = (CalendarModel)model;
            // A null or empty summary falls back to the fixed name "Unknown". Any other summary is
            // passed through CorrectFileName.
            if (string.IsNullOrEmpty(cm.Summary))
            {
                return "Unknown";
            }
            else
            {
                return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(cm.Summary);
            }
        }
        /// <summary>
        /// Create data content
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>List data content</returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The cast throws InvalidCastException for a model that is not a CalendarModel.
            CalendarModel cal = (CalendarModel)model;
            List<string> list = new List<string>();
            StringBuilder contentStr = new StringBuilder();
            // The separator is appended after every field except the last, so each row has eight
            // fields and seven commas whatever is empty. For example, a record whose only text is
            // Summary "Team" yields "Team,,,," followed by the AllDay text and then ",,,".
            string dataseparator = ",";
            // A null or empty text field writes nothing, which leaves an empty cell. Non-empty
            // text goes through CovertSpecialChar before it is appended.
            if (!string.IsNullOrEmpty(cal.Summary))
            {
                contentStr.Append(CovertSpecialChar(cal.Summary));
            }
            contentStr.Append(dataseparator);
            if (!string.IsNullOrEmpty(cal.Description))
            {
                contentStr.Append(CovertSpecialChar(cal.Description));
            }
            contentStr.Append(dataseparator);
            if (!string.IsNullOrEmpty(cal.Location))
            {
                contentStr.Append(CovertSpecialChar(cal.Location));
            }
            contentStr.Append(dataseparator);
            if (!string.IsNullOrEmpty(cal.Url))
            {
                contentStr.Append(CovertSpecialChar(cal.Url));
            }
            contentStr.Append(dataseparator);
            // AllDay is written unconditionally in its ToString form, so this column is never
            // skipped.
            contentStr.Append(cal.AllDay.ToString());
            contentStr.Append(dataseparator);
            // The three date and time columns go through CovertSpecialTimeChar rather than
            // CovertSpecialChar, and an empty value again leaves an empty cell.
            if (!string.IsNullOrEmpty(cal.CreationDateText))
            {
                contentStr.Append(CovertSpecialTimeChar(cal.CreationDateText));
            }
            contentStr.Append(dataseparator);
            if (!string.IsNullOrEmpty(cal.StartTimeText))
            {
                contentStr.Append(CovertSpecialTimeChar(cal.StartTimeText));
            }
            contentStr.Append(dataseparator);
            if (!string.IsNullOrEmpty(cal.EndTimeText))
            {
                contentStr.Append(CovertSpecialTimeChar(cal.EndTimeText));
            }
            // The whole record becomes a single list entry, so one model maps to exactly one CSV
            // row.
            list.Add(contentStr.ToString());
            return list;
        }
        #endregion
    }
}
