/*
 * Turns one recovered note into lines of a tab-separated text export: the item name, a separator,
 * a column header, then a single row with title, modification date and HTML-stripped content.
 * GetFileName picks the output name by the same rule as the HTML export. Culture selects the
 * header and item label, though every branch yields the same text.
 */
using System;
using System.Collections.Generic;
using SqliteDAO.Model;
using RecoveryBLL.Interface;
using SqliteDAO.Utility;
using ToolsBag.Tool;
namespace RecoveryBLL.RecoveryData.Notes
{
    class NoteTXTRecovery : DetailBaseRecovery, IRecoveryTXT
    {
        /// <summary>
        /// Throws on the cast for any model that is not a NoteModel. The row always has exactly
        /// three tab-separated fields.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            NoteModel noteModel = (NoteModel)model;
            List<string> lineList = new List<string>();
            List<string> headList = CreateTxtFileHeadData();
            lineList.Add(GetRecoveryItemName());
            lineList.AddRange(headList);
            // Unlike the HTML export, the content is passed through FilterHTML.FilterHTMLText
            // before it is written.
            string content = FilterHTML.FilterHTMLText(noteModel.Content);
            // ConvertContent turns an empty title or empty content into "Null", so those columns
            // are never blank.
            lineList.Add(ConvertContent(noteModel.Title) + "\t" + noteModel.ModifyDateText + "\t" + ConvertContent(content));
            // A line holding only a carriage return ends the record.
            lineList.Add("\r");
            return lineList;
        }

        /// <summary>
        /// Uses the title, else the first 20 characters of the content, then cleans it and caps it
        /// at 26 characters. For example, a 40-character title becomes its first 26 characters, and
        /// an empty result falls back to the current time as yyyyMMddHHmmss.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            string fileName = "";
            NoteModel noteModel = (NoteModel)model;
            string noteTitle = noteModel.Title;
            string noteContentString = noteModel.Content;
            if (String.IsNullOrEmpty(noteTitle))
            {
                if (!String.IsNullOrEmpty(noteContentString) && noteContentString.Length > 20)
                {
                    fileName = noteContentString.Substring(0, 20);
                }
                else
                {
                    fileName = noteContentString;
                }
            }
            else 
            {
                fileName = noteTitle;
            }
            fileName = RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(fileName);
            //filter null file name
            if (String.IsNullOrEmpty(fileName))
            {
                fileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            }
            else
            {
                if (fileName.Length > 26)
                {
                    fileName = fileName.Substring(0, 26);
                }
            }
            return fileName;
        }

        public List<string> CreateTxtFileHeadData()
        {
            List<string> headList = new List<string>();
            headList.Add("-------------------------------------------------------------------------------------------------------------------");
            // Every case, including the default, adds the same English header.
            switch (Culture)
            {
                case "en-US":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "de-DE":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "ja-JP":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "fr-FR":
                    headList.Add("Title\tDate\tContent");
                    break;
                case "sp-SP":
                    headList.Add("Title\tDate\tContent");
                    break;
                default:
                    headList.Add("Title\tDate\tContent");
                    break;
            }
            return headList;
        }

        /// <summary>
        /// Returns "Null" for null or empty input and the input unchanged otherwise.
        /// </summary>
        private string ConvertContent(string content)
        {
            if (String.IsNullOrEmpty(content))
            {
                return "Null";
            }
            else 
            {
                return content;
            }
        }


        public string GetRecoveryItemName()
        {
            string itemString = "";
            // Every case, including the default, yields "Notes".
            switch (Culture)
            {
                case "en-US":
                    itemString = "Notes";
                    break;
                case "de-DE":
                    itemString = "Notes";
                    break;
                case "ja-JP":
                    itemString = "Notes";
                    break;
                case "fr-FR":
                    itemString = "Notes";
                    break;
                case "sp-SP":
                    itemString = "Notes";
                    break;
                default:
                    itemString = "Notes";
                    break;
            }
            return itemString;
        }
    }
}
