/*
 * Turns a note record into one CSV line for export and chooses the file name, header row and
 * display name used for that export. CreateDataContent writes title, modify date and filtered
 * content as three comma-separated fields. GetFileName derives a short name from the title or from
 * the start of the content. The two Culture switches supply the header row and the item-type name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RecoveryBLL.Interface;
using RecoveryBLL.Utility;
using SqliteDAO.Utility;
using ToolsBag.SysLog;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Notes
{
    /// <summary>
    /// Every incoming DataBaseModel is cast to NoteModel, so passing any other model type throws
    /// InvalidCastException.
    /// </summary>
    class NoteCSVRecovery : DetailBaseRecovery, IRecoveryCSV
    {
        public NoteCSVRecovery()
             : base()
        {

        }

        /// <summary>
        /// 创建需要导出的备忘录详细信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            NoteModel detailModel = (NoteModel)model;
            List<string> dataList = new List<string>();

            // Builds exactly one row, with each field passed through the base CovertSpecialChar. A
            // separator is written even when a field is empty, so a note with no title and no date
            // still starts with two commas, and its content stays in the third column of the
            // three-column header.
            StringBuilder sbData = new StringBuilder();
            //标题
            if (!string.IsNullOrEmpty(detailModel.Title))
            {
                sbData.Append(CovertSpecialChar(detailModel.Title));
            }
            sbData.Append(",");
            //修改日期
            if (!string.IsNullOrEmpty(detailModel.ModifyDateText))
            {
                sbData.Append(CovertSpecialChar(detailModel.ModifyDateText));
            }
            sbData.Append(",");
            //内容
            string plainContent = FilterHTML.FilterHTMLText(detailModel.Content);
            if (!string.IsNullOrEmpty(plainContent))
            {
                sbData.Append(CovertSpecialChar(plainContent));
            }
            dataList.Add(sbData.ToString());

            return dataList;
        }

        /// <summary>
        /// 获取文件名称
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            string name = "";
            NoteModel detailModel = (NoteModel)model;
            string title = detailModel.Title;
            string content = detailModel.Content;
            // The title wins when set; otherwise the content is used. For example, untitled
            // 35-character content gives its first 20 characters, while shorter content is used
            // whole.
            if(string.IsNullOrEmpty(title))
            {
                //如果备忘录标题为空，则使用截取内容的方式
                if (!string.IsNullOrEmpty(content) && content.Length > 20)
                {
                    name = content.Substring(0, 20);
                }
                else
                {
                    name = content;
                }
            }
            else
            {
                //备忘录有设置标题，则标题优先
                name = title;
            }
            name = RecoveryHelp.CorrectFileName(name);
            // If the corrected name is empty, the current local time as yyyyMMddHHmmss (14 digits)
            // is used, so the file still gets a name.
            if (string.IsNullOrEmpty(name))
            {
                name = DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            // Caps the final name at 26 characters whatever its source; for example, a
            // 40-character title keeps only its first 26.
            if(name.Length > 26)
            {
                name = name.Substring(0, 26); 
            }
            return name;
        }

        /// <summary>
        /// 获取Excel的CSV文件头数据
        /// </summary>
        /// <returns></returns>
        public string CreateCSVFileHeadData()
        {
            //备忘录文件头翻译
            string fileHeadStr = "";
            // Every case, including default, returns the same English header, so Culture does not
            // change the header row; its three columns follow the field order written by
            // CreateDataContent.
            switch (Culture)
            {
                case "en-US":
                    fileHeadStr = "Title,Date,Content";
                    break;
                case "de-DE":
                    fileHeadStr = "Title,Date,Content";
                    break;
                case "ja-JP":
                    fileHeadStr = "Title,Date,Content";
                    break;
                case "fr-FR":
                    fileHeadStr = "Title,Date,Content";
                    break;
                case "sp-SP":
                    fileHeadStr = "Title,Date,Content";
                    break;
                default:
                    fileHeadStr = "Title,Date,Content";
                    break;
            }
            return fileHeadStr;
        }

        /// <summary>
        /// 获取导出的数据项名称
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            //备忘录数据纯显示的名称翻译
            string strName = "";
            // As with the header, each case returns "Note", so the display name is the same for
            // every Culture value.
            switch (Culture)
            {
                case "en-US":
                    strName = "Note";
                    break;
                case "de-DE":
                    strName = "Note";
                    break;
                case "ja-JP":
                    strName = "Note";
                    break;
                case "fr-FR":
                    strName = "Note";
                    break;
                case "sp-SP":
                    strName = "Note";
                    break;
                default:
                    strName = "Note";
                    break;
            }
            return strName;
        }
    }
}
