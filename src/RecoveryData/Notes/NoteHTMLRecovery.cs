/*
 * Builds a one-page HTML document for a single recovered note and returns it as a list of lines.
 * CreateDataContent stores the note's title, derived name and creation time in fields. It then
 * asks GenerateHeadHtml, GenerateBodyHtml and GenerateEndHtml for their fragments, and between
 * them adds a date paragraph, one image block per backed-up attachment and the note content. The
 * Generate methods read those fields, so called on their own they use whatever the last
 * CreateDataContent call stored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SqliteDAO.Model;
using RecoveryBLL.Interface;
using ToolsBag.Tool;
using SqliteDAO.Utility;
namespace RecoveryBLL.RecoveryData.Notes
{
    class NoteHTMLRecovery : DetailBaseRecovery, IRecoveryHTML
    {
        /// <summary>
        /// Output buffer recreated by each CreateDataContent call; CreateAttachemntHtml appends to
        /// it, so it can only run after that assignment.
        /// </summary>
        private List<string> htmlLineList;
        /// <summary>
        /// These three fields are set by CreateDataContent and read by the Generate methods.
        /// </summary>
        private string pageTitle = "";
        private string noteName = "";
        private string noteTime = "";
        public NoteHTMLRecovery()
        {

        }

        public List<string> GenerateHeadHtml()
        {
            List<string> headList = new List<string>() { "<!DOCTYPE html><html><head>",
            "<meta charset=\"utf-8\" />"};
            // The placeholder is written into the field itself, so the banner later built by
            // GenerateBodyHtml shows the same text.
            if (String.IsNullOrEmpty(pageTitle))
            {
                pageTitle = "Unkown";
            }
            headList.Add(String.Format("<title>{0}</title>", WebUtility.HtmlEncode(pageTitle)));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px;min-height:500px;}");
            headList.Add(".cont h1{ height: 32px; font-size:20px; color: #000;}");
            headList.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");
            return headList;
        }

        /// <summary>
        /// Leaves the wrap and cont divs open; GenerateEndHtml closes them together with body and
        /// html.
        /// </summary>
        public List<string> GenerateBodyHtml()
        {
            List<string> bodyList = new List<string>() { "<body>", "<div class=\"wrap\">",
                String.Format("<div class=\"top\">{0}</div>",WebUtility.HtmlEncode(pageTitle)), 
                "<div class=\"cont\">"};
            string noteTitleName = "";
            noteName = RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(noteName);
            // The headline is capped at 26 characters plus "...", so a 30-character name shows its
            // first 26 characters and an ellipsis. An empty name shows "Note Title".
            if (!String.IsNullOrEmpty(noteName))
            {
                if (noteName.Length > 26)
                {
                    noteTitleName = noteName.Substring(0, 26) + "...";
                }
                else
                {
                    noteTitleName = noteName;
                }
            }
            else
            {
                noteTitleName = "Note Title";
            }
            bodyList.Add("<div style=\"height: 32px; border-bottom: 1px solid #e5e5e5;\">");
            bodyList.Add(String.Format("<h1 style=\"float: left;\">{0}</h1>",WebUtility.HtmlEncode(noteTitleName)));
            bodyList.Add(String.Format("<span style=\"float: right; margin: 10px 0 0 0;\">{0}</span></div>", WebUtility.HtmlEncode(noteTime)));
            return bodyList;
        }

        public List<string> GenerateEndHtml()
        {
            return new List<string>() { "</div></div></body></html>" };
        }

        /// <summary>
        /// Throws on the cast for any model that is not a NoteModel. Appends in page order: head,
        /// banner and headline, a break, an optional date, attachments, content and closing tags.
        /// Content is inserted without encoding, so markup in it renders as HTML.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            NoteModel noteModel = (NoteModel)model;
            pageTitle = noteModel.Title;
            noteName = GetFileName(model);
            noteTime = noteModel.NoteCreateTime;
            htmlLineList = new List<string>();
            htmlLineList.AddRange(GenerateHeadHtml());
            htmlLineList.AddRange(GenerateBodyHtml());
            htmlLineList.Add("<br/>");
            //show note date
            if (noteModel.CreatDate != 0.0)
            {
                // A zero CreatDate skips the paragraph. If the conversion throws, the paragraph is
                // still written but empty, because a null argument formats as an empty string.
                DateTime? date = null;
                try
                {
                    date = CommonTool.GetDateTimeFromTimeStamp2001(noteModel.CreatDate);
                }
                catch (Exception)
                {
                    date = null;
                }
                htmlLineList.Add(String.Format("<p class=\"date\">{0}</p>", date));
            }
            //add attachemnt list
            if (noteModel.AttachmentList != null && noteModel.AttachmentList.Count > 0)
            {
                foreach (NoteAttachment item in noteModel.AttachmentList)
                {
                    CreateAttachemntHtml(item);
                }
            }
            //add content
            htmlLineList.Add(String.Format("<div>{0}</div>", noteModel.Content));
            htmlLineList.AddRange(GenerateEndHtml());
            return htmlLineList;
        }

        /// <summary>
        /// Attachments with a null or empty backup path add nothing. Otherwise it writes three
        /// nested block_table divs around a one-cell table, using the HTML-encoded path as both
        /// link target and image source.
        /// </summary>
        private void CreateAttachemntHtml(NoteAttachment attItem)
        {
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }
            htmlLineList.Add("<div class=\"block_table\">");
            htmlLineList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            htmlLineList.Add("<table width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">");
            string encodedPath = WebUtility.HtmlEncode(attItem.BackUpFilePath);
            htmlLineList.Add(String.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>",encodedPath,encodedPath));
            htmlLineList.Add("</div></div></div>");
        }

        /// <summary>
        /// Uses the title, or, when the title is empty, the content's first 20 characters (all of
        /// it if 20 or fewer). The result is passed through CorrectFileName and cut to 26
        /// characters. If nothing remains, the local time as yyyyMMddHHmmss is used, so calls
        /// within the same second get the same name.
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

        public string GetRecoveryItemName()
        {
            return "Notes";
        }
    }
}
