/*
 * Turns bookmark or Safari history records into CSV text: a fixed header, one "title,url" row per
 * record, and a name for the exported item. A flag set at construction decides two things: which
 * model type CreateDataContent casts each record to, and whether GetRecoveryItemName reports
 * bookmarks or Safari history. Culture, from the base class, is read by both the header switch and
 * the name switch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SqliteDAO.Model;
using RecoveryBLL.Interface;

namespace RecoveryBLL.RecoveryData.Bookmark
{
    ///<summary>
    /// 书签恢复到Csv文件
    ///</summary>
    class BookmarkCSVRecovery : DetailBaseRecovery, IRecoveryCSV
    {
         /// <summary>
        /// True 为恢复书签  False 为恢复历史记录
        /// </summary>
        private bool _isBookmark;
     
        /// <summary>
        /// 把数据库 Bookmarks.db 恢复至 CSV 格式的参数无参构造
        /// </summary>
        public BookmarkCSVRecovery()
        {
            // The parameterless form exports bookmarks; pass false to the other constructor to
            // export Safari history instead.
            _isBookmark = true;
        }

        /// <summary>
        /// 把数据库 Bookmarks.db 恢复至 CSV 格式的带参构造
        /// </summary>
        public BookmarkCSVRecovery(bool isBookmark)
        {
            _isBookmark = isBookmark;
        }

        public string CreateCSVFileHeadData()
        {
            string headData = "";

            // Every branch, default included, yields "Title,Url", so the header is the same for
            // every Culture value and matches the two columns that CreateDataContent writes.
            switch (Culture)
            {
                case "en-US":
                    headData = "Title,Url";
                    break;
                case "de-DE":
                    headData = "Title,Url";
                    break;
                case "ja-JP":
                    headData = "Title,Url";
                    break;
                case "fr-FR":
                    headData = "Title,Url";
                    break;
                case "sp-SP":
                    headData = "Title,Url";
                    break;
                default:
                    headData = "Title,Url";
                    break;
            }
            return headData;
        }

        public override string GetFileName(DataBaseModel model)
        {
            return "";
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            string title = "";
            string url = "";
            // The cast follows the flag and not the record, so a model of the other type throws
            // InvalidCastException here.
            if (_isBookmark)
            {
                BookmarkModel bookModel = (BookmarkModel)model;
                title = bookModel.Title;
                url = bookModel.Url;
            }
            else
            {
                // History rows take their URL from RedirectDistinationUrl.
                SafariHistoryModel historyModel = (SafariHistoryModel)model;
                title = historyModel.Title;
                url = historyModel.RedirectDistinationUrl;
            }
            List<string> bodyConent = new List<string>() ;
            
            StringBuilder strBuilder = new StringBuilder();
            // Null or empty values get a placeholder and skip CovertSpecialChar, so a record with
            // neither field becomes "Unknown Title,Unknown Url".
            if (!string.IsNullOrEmpty(title))
            {
                strBuilder.Append(CovertSpecialChar(title));
            }
            else
            {
                strBuilder.Append("Unknown Title");
            }
            strBuilder.Append(",");
            if (!string.IsNullOrEmpty(url))
            {
                strBuilder.Append(CovertSpecialChar(url));
            }
            else
            {
                strBuilder.Append("Unknown Url");
            }
           
            // The list always holds exactly one line, and no newline is added here.
            bodyConent.Add(strBuilder.ToString());
            return bodyConent;
        }


        #region IRecoveryCSV 成员


        /// <summary>
        /// 获取恢复项的名称 【书签 or Safari】
        /// </summary>
        /// <returns></returns>
        public string GetRecoveryItemName()
        {
            string recoveryName = "";
            // All culture branches give the same English name and only the flag changes it, e.g.
            // false gives "SafariHistory".
            switch (Culture)
            {
                case "en-US":
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "de-DE":
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "ja-JP":
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "fr-FR":
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                case "sp-SP":
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
                default:
                    recoveryName = _isBookmark ? "Bookmark" : "SafariHistory";
                    break;
            }
            return recoveryName;
        }

        #endregion
    }
}
