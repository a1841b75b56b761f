/*
 * Builds the pieces of an HTML page that lists call-history records. GenerateHeadHtml opens the
 * document and holds its title and style sheet. GenerateBodyHtml opens the body with a banner
 * showing the contact name. GenerateHtmlTable wraps row strings from CreateCallContentHtml in a
 * table, and GenerateEndHtml closes what the body opened. A caller assembles these in that order,
 * and the tags only balance when all of them are used together. Text taken from records is
 * HTML-encoded before it enters the markup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolsBag.Tool;
using SqliteDAO.Model;
using System.IO;
using System.Net;

namespace RecoveryBLL.RecoveryData.CallHistory
{
    class CallHistoryHTMLRecovery : DetailBaseRecovery
    {
        #region HTML内容
        /// <summary>
        /// 获取当前通话记录项目的名称。
        /// </summary>
        /// <returns>项目名称。</returns>
        public string GetRecoveryItemName()
        {
            string recoveryName = "";
            // Every case returns "CallHistory", which GenerateHeadHtml uses as the page title.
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
        /// Generate head html
        /// </summary>
        /// <returns>Head html contents</returns>
        public List<string> GenerateHeadHtml()
        {
            // Opens html and head and closes head only. The body and its wrap and cont divs come
            // from GenerateBodyHtml. The ".cont table td" rule styles the rows from
            // CreateCallContentHtml, and its 30px top padding spaces the rows apart.
            List<string> headHtml = new List<string>() 
            {
                "<!DOCTYPE html><html><head>",
                "<meta charset=\"utf-8\" />",
                string.Format("<title>{0}</title>",GetRecoveryItemName()),
                "<style type=\"text/css\">", 
                "*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}",
                "body{ background: #eee}",
                ".wrap{ width: 640px; margin: 0 auto;}",
                ".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
                ".cont{ background: #fff; padding: 18px;}",
                ".cont h1{ height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}",
                ".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}",
                ".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}",
                "</style></head>"
            };
            return headHtml;
        }
        /// <summary>
        /// Generate body html
        /// </summary>
        /// <param name="contactName">Contact name</param>
        /// <returns>Body html contents</returns>
        public List<string> GenerateBodyHtml(string contactName)
        {
            // The contact name is HTML-encoded, so a name such as "A&B" shows as text rather than
            // markup. The cont div is left open for the table and is closed by GenerateEndHtml.
            List<string> bodyHtml = new List<string>() 
            {
                "<body><div class=\"wrap\">",
                string.Format("<div class=\"top\">{0}</div>",WebUtility.HtmlEncode(contactName) ),
                "<div class=\"cont\">"
            };
            return bodyHtml;
        }
        /// <summary>
        /// Generate end html
        /// </summary>
        /// <returns>End html contents</returns>
        public List<string> GenerateEndHtml()
        {
            // Closes, in this order, the cont div, the wrap div, body and html, matching what
            // GenerateBodyHtml and GenerateHeadHtml opened.
            List<string> endHtml = new List<string>()
            {
                "</div></div></body></html>"
            };
            return endHtml;
        }
        #endregion
        /// <summary>
        /// Get file name
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>File name or empty</returns>
        public override string GetFileName(DataBaseModel model)
        {
            // Returns an empty name for every model.
            return "";
        }
        /// <summary>
        /// 生成Html Table
        /// </summary>
        /// <param name="tableData">Table rows</param>
        /// <returns>Table rows wrapped in a table tag</returns>
        public List<string> GenerateHtmlTable(List<string> tableData)
        {
            // The table tags are added to the caller's own list, which is also the list returned.
            // Calling this twice on one list nests a second table around the first. A null list is
            // returned as null.
            if (tableData != null)
            {
                tableData.Insert(0, "<table cellpadding=\"0\" cellspacing=\"0\" width=\"604\" >");
                tableData.Add("</table>");
            }
            return tableData;
        }
        /// <summary>
        /// Create call content in Html 
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>Html table content</returns>
        public string CreateCallContentHtml(DataBaseModel model)
        {
            // The cast throws InvalidCastException for a model that is not a CallHistoryModel.
            CallHistoryModel callmodel = (CallHistoryModel)model;
            StringBuilder contactContent = new StringBuilder();
            // The cell widths 175 + 225 + 100 + 104 add up to the table width of 604. Keep them in
            // sync if columns change. Field values are HTML-encoded.
            contactContent.Append(string.Format("<tr><td width=\"175\">{0}</td>", WebUtility.HtmlEncode(callmodel.Address)));
            contactContent.Append(string.Format("<td width=\"225\">{0}</td>",WebUtility.HtmlEncode(callmodel.DateText)));
            contactContent.Append(string.Format("<td width=\"100\">{0}</td>", WebUtility.HtmlEncode(callmodel.CallingType.ToString())));
            contactContent.Append(string.Format("<td width=\"104\">{0}</td></tr>", WebUtility.HtmlEncode(callmodel.DurationText)));
            return contactContent.ToString();
        }
        /// <summary>
        /// Create data content
        /// </summary>
        /// <param name="model">DataBaseModel object</param>
        /// <returns>List data content</returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // Returns null for every model.
            return null;
        }
        #endregion
    }
}
