/*
 * Builds one self-contained HTML page for an SMSChatModel conversation, returned as a list of
 * markup fragments in document order. CreateDataContent resets the shared fields on each call,
 * then writes the head (inline CSS), the opening body and heading, one block per message, and the
 * closing tags, in that order. Each message becomes a date line plus text bubbles and/or
 * attachment images. The bubble and image helpers append to the same _smsbuilderList, so they only
 * work after CreateDataContent has created it. A message that throws while being written is logged
 * and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using SqliteDAO.Model;
using RecoveryBLL.Interface;
using DeviceConnector;
using ToolsBag.Tool;
using SqliteDAO.Utility;

namespace RecoveryBLL.RecoveryData.Message
{
    /// <summary>
    /// SMS recovery data for HTML
    /// </summary>
    class MessageHTMLRecovery : DetailBaseRecovery
    {
        /// <summary>
        /// html page title
        /// </summary>
        string pageTitle = "";
        /// <summary>
        /// sms name
        /// </summary>
        string smsName = "";
        /// <summary>
        /// sms time
        /// </summary>
        string smsTime = "";
        /// <summary>
        /// SMS List
        /// </summary>
        List<string> _smsbuilderList;

        /// <summary>
        /// Get File Name
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string GetFileName(DataBaseModel model)
        {
            // The contact name passed through RecoveryHelp.CorrectFileName serves as the file name
            // and, through smsName, as the page heading.
            return RecoveryBLL.Utility.RecoveryHelp.CorrectFileName(((SMSChatModel)model).ContactName);
        }

        /// <summary>
        /// create html data content
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // A null model skips all building and returns the current _smsbuilderList field as it
            // stands.
            if (model != null)
            {
                SMSChatModel smsChatModel = (SMSChatModel)model;
                // pageTitle and smsName must be set before the head and body helpers run, because
                // those helpers read the fields when they format the title and heading.
                pageTitle = "Messages";
                smsName = GetFileName(model);
                smsTime = smsChatModel.LastMsgDate.ToString();
                // A fresh list per call, so fragments from a previous conversation never leak into
                // this page.
                _smsbuilderList = new List<string>();
                GenerateMessageHeadHtml();

                GenerateMessageBodyHtml();
                string messageTypeText = "";
                bool isiMessage = false;
                // The service name is lowercased, so "iMessage" becomes "imessage" and matches the
                // "i" prefix, while "SMS" becomes "sms" and falls to "Text Message". An empty or
                // null service counts as a text message.
                string handleService = string.IsNullOrEmpty(smsChatModel.HandleService) ? "" : smsChatModel.HandleService.ToLower();
                if (handleService.StartsWith("i"))
                {
                    isiMessage = true;
                    messageTypeText = "iMessage";
                }
                else
                {
                    isiMessage = false;
                    messageTypeText = "Text Message";
                }

                List<MessageModel> messageModelList = smsChatModel.MsgModelList;

                // Returning null here also discards the head and body fragments already added.
                if (messageModelList == null)
                {
                    return null;
                }
                else
                {
                    // A single label for the whole conversation, placed above the first message.
                    _smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", messageTypeText));
                    foreach (MessageModel messageModel in messageModelList)
                    {
                        try
                        {
                            // A zero timestamp means no date line for that message. If the
                            // conversion throws, date stays null and string.Format writes an empty
                            // paragraph instead.
                            if (messageModel.MsgDate != 0)
                            {
                                DateTime? date=null;
                                try
                                {
                                    date = CommonTool.GetDateTimeFromTimeStamp2001(messageModel.MsgDate);
                                }
                                catch (Exception)
                                {
                                    date = null;        
                                }
                              
                                _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>",date));
                            }

                            // Received messages, read or unread, are drawn left; anything marked
                            // sent is drawn right as the owner's own bubble.
                            bool isReceived = true;
                            if (messageModel.IsSent != 0)
                            {
                                isReceived = false;
                            }

                            // A text made only of the object replacement character marks a pure
                            // attachment message; only the first attachment entry is used, if any.
                            if (messageModel.MsgText.Equals("￼"))
                            {
                                // Any further entries in AttachmentList are not shown for this
                                // case.
                                AttachmentModel attModel = messageModel.AttachmentList != null && messageModel.AttachmentList.Count > 0 ? messageModel.AttachmentList[0] : null;
                                // Each detail entry with a backed-up file becomes its own image
                                // block. Entries without a path are dropped inside
                                // CreateAttachemntHtml.
                                if (attModel != null && attModel.AttachDetailList.Count > 0)
                                {
                                    foreach (var attItem in attModel.AttachDetailList)
                                    {
                                        if (string.IsNullOrEmpty(messageModel.PhoneNumber))
                                        {
                                            // MsgDateText must parse as a date; times use a
                                            // 24-hour clock.
                                            this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                        }
                                        else
                                        {
                                            this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"), messageModel.PhoneNumber);
                                        }
                                    }
                                }
                            }
                            else if (string.IsNullOrEmpty(messageModel.MsgText.Replace("￼", "")))
                            {
                                // Reached when the text is made only of replacement characters,
                                // e.g. "￼￼". Here every attachment in the list is shown, but only
                                // when IsAttachments is set.
                                List<AttachmentModel> attModelList = null;
                                if (messageModel.IsAttachments && messageModel.AttachmentList != null && messageModel.AttachmentList.Count > 0)
                                {
                                    attModelList = messageModel.AttachmentList;
                                }

                                if (attModelList != null)
                                {
                                    foreach (AttachmentModel attModel in attModelList)
                                    {
                                        if (attModel != null && attModel.AttachDetailList.Count > 0)
                                        {
                                            foreach (var attItem in attModel.AttachDetailList)
                                            {
                                                if (string.IsNullOrEmpty(messageModel.PhoneNumber))
                                                {
                                                    this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                                }
                                                else
                                                {
                                                    this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"), messageModel.PhoneNumber);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (messageModel.MsgText.Contains("￼"))
                            {

                                // Mixed text and attachments. Attachments are only used when
                                // IsAttachments is set and the list is non-empty.
                                List<AttachmentModel> attModelList = null;
                                if (messageModel.IsAttachments && messageModel.AttachmentList != null && messageModel.AttachmentList.Count > 0)
                                {
                                    attModelList = messageModel.AttachmentList;
                                }
                                // Pieces and attachments are matched by index. "Hi￼there" splits
                                // into ["Hi","there"]: "Hi" is written, then attachment 0, then
                                // "there", then attachment 1 if it exists.
                                string[] msgTextArr = messageModel.MsgText.Split('￼');
                                if (msgTextArr != null && msgTextArr.Count() > 0)
                                {
                                    for (int i = 0; i < msgTextArr.Length; i++)
                                    {
                                        // An empty piece, as at the start of "￼Hi", shows the
                                        // attachment at its position, if there is one.
                                        if (string.IsNullOrEmpty(msgTextArr[i]) && attModelList != null)
                                        {
                                            AttachmentModel attModel = i < attModelList.Count ? attModelList[i] : null;
                                            if (attModel != null && attModel.AttachDetailList.Count > 0)
                                            {
                                                foreach (var attItem in attModel.AttachDetailList)
                                                {
                                                    if (string.IsNullOrEmpty(messageModel.PhoneNumber))
                                                    {
                                                        this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                                    }
                                                    else
                                                    {
                                                        this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"), messageModel.PhoneNumber);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No sender is passed on this path, so received pieces
                                            // show only the time. The attachment with the same
                                            // index follows the text piece.
                                            this.CreateMsgTextHtml(msgTextArr[i], isiMessage, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                            if (attModelList != null && i < attModelList.Count)
                                            {
                                                AttachmentModel attModel = attModelList[i];
                                                if (attModel != null && attModel.AttachDetailList.Count > 0)
                                                {
                                                    foreach (var attItem in attModel.AttachDetailList)
                                                    {
                                                        if (string.IsNullOrEmpty(messageModel.PhoneNumber))
                                                        {
                                                            this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                                        }
                                                        else
                                                        {
                                                            this.CreateAttachemntHtml(attItem, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"), messageModel.PhoneNumber);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Plain text with no attachment marker. The sender label appears
                                // only when PhoneNumber is non-empty.
                                if (string.IsNullOrEmpty(messageModel.PhoneNumber))
                                {
                                    CreateMsgTextHtml(messageModel.MsgText, isiMessage, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"));
                                }
                                else
                                {
                                    CreateMsgTextHtml(messageModel.MsgText, isiMessage, isReceived, Convert.ToDateTime(messageModel.MsgDateText).ToString("HH:mm:ss"), messageModel.PhoneNumber);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A message that cannot be written, e.g. with an unparsable date text,
                            // is left out and logged; the rest of the conversation is still written.
                            ToolsBag.SysLog.LogMessager.WriteInfo("Create SMS message html is error: " + ex.Message);
                        }
                    }
                    // Closes the cont and wrap divs opened by GenerateMessageBodyHtml, plus body
                    // and html.
                    GenerateMessageEndHtml();
                }
            }
            // Each string is one markup fragment. Joining them in order yields the full page.
            return _smsbuilderList;
        }


        /// <summary>
        /// create attachment html
        /// </summary>
        /// <param name="attItem"></param>
        private void CreateAttachemntHtml(AttachDetailModel attItem, bool isReceived, string timeText, string sender = "")
        {
            // An attachment with no backed-up file path produces no markup at all, not even its
            // time line.
            if (string.IsNullOrEmpty(attItem.BackUpFilePath))
            {
                return;
            }
            // The sender and the file path are HTML-encoded before insertion, so characters such
            // as < or " in them cannot break the markup.
            sender = WebUtility.HtmlEncode(sender);
            string align = "";
            if (isReceived)
            {
                align = "left";
            }
            else
            {
                align = "right";
            }

            // Three block_table divs are opened across these two lines and closed together by the
            // single line at the end of the method.
            _smsbuilderList.Add("<div class=\"block_table\">");
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");

            // A sent item shows a right-aligned time. A received one shows the sender, two spaces,
            // then the time, e.g. "555  14:05:09", or the time alone when there is no sender.
            if (!string.IsNullOrEmpty(timeText))
            {
                if (!isReceived)
                {
                    _smsbuilderList.Add(string.Format("<p class=\"textright\">{0}</p>", timeText));
                }
                else
                {
                    if (string.IsNullOrEmpty(sender))
                    {
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", timeText));
                    }
                    else
                    {
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", (sender + "  " + timeText)));
                    }
                }
            }

            // The left or right class makes the table float to that side through the .left/.right
            // CSS rules. Those rules also float the image inside it.
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
            string attachPath = WebUtility.HtmlEncode(attItem.BackUpFilePath);
            // The same encoded path is used as both link target and image source, so the image
            // opens the backed-up file in a new window.
            _smsbuilderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" /></a></td></tr></table>", attachPath, attachPath));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// create msg text html
        /// </summary>
        /// <param name="msgText"></param>
        /// <param name="isimessage"></param>
        /// <param name="isReceived"></param>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isReceived, string timeText, string sender = "")
        {
            // Encoding the message text keeps user content such as "<b>" shown literally rather
            // than parsed as markup.
            msgText = WebUtility.HtmlEncode(msgText);
            sender = WebUtility.HtmlEncode(sender);
            string align = "";
            string parentClass = "block_table";
            string classSuffix = "";
            // The suffix picks the bubble style. Received uses "2" (grey #e9e9ed, *2 corner
            // images). Sent iMessage uses "" (blue #20a8fe). Sent text message uses "3" (green
            // #79eb60) and also changes the outer div class to cont_block.
            if (isReceived)
            {
                align = "left";
                classSuffix = "2";
            }
            else
            {
                if (isimessage)
                {
                    classSuffix = "";
                }
                else
                {
                    classSuffix = "3";
                    parentClass = "cont_block";
                }
                align = "right";
            }
            // Together with the next line this opens three divs, which the last line of the method
            // closes together.
            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", parentClass));

            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");

            if (!string.IsNullOrEmpty(timeText))
            {
                if (!isReceived)
                {
                    _smsbuilderList.Add(string.Format("<p class=\"textright\">{0}</p>", timeText));
                }
                else
                {
                    if(string.IsNullOrEmpty(sender))
                    {
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", timeText)); 
                    }
                    else
                    {
                        _smsbuilderList.Add(string.Format("<p>{0}</p>", (sender+"  "+timeText)));  
                    }
                }
            }

            // The bubble is a 3×3 table: the corner and edge cells draw rounded borders via
            // background images, and the centre cell holds the text.
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", classSuffix));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", classSuffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", classSuffix));
            // A received bubble puts the right_mid edge image in the left column and a 14px spacer
            // on the right. A sent bubble swaps them, so the edge image sits on the outer side.
            if (isReceived)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", classSuffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", classSuffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", classSuffix));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", classSuffix));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", classSuffix, msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", classSuffix));
            }

            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", classSuffix));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", classSuffix));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", classSuffix));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// generate message head html
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
            // Emits the document head with all CSS inline. pageTitle is inserted without encoding,
            // so it must already be valid markup text.
            _smsbuilderList.Add("<!DOCTYPE html><html>");
            _smsbuilderList.Add("<head><meta charset=\"utf-8\" />");
            _smsbuilderList.Add(string.Format("<title>{0}</title>", pageTitle));
            _smsbuilderList.Add("<style type=\"text/css\">");
            _smsbuilderList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            _smsbuilderList.Add("body{ background: #eee}");
            _smsbuilderList.Add("img{border: none;max-width:640px;}");
            _smsbuilderList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            _smsbuilderList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            _smsbuilderList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            _smsbuilderList.Add(".cont h1{ width: 600px; font-size:20px; color: #000; padding-bottom:2px; border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(".date{ font-size: 14px; color: #919191; text-align:center;  clear:both; padding-top:20px;}");
            _smsbuilderList.Add(".imessage{font-size: 14px;color: #919191; text-align: center;margin: 20px 0 -10px 0;}");
            _smsbuilderList.Add(".right{ float: right;}");
            _smsbuilderList.Add(".left{ float: left;}");
            // Corner and edge image URLs are relative, so they resolve against the folder the HTML
            // file is opened from.
            _smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            // 604px width plus 18px padding on each side of .cont gives the 640px width of .wrap.
            _smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            // 302px is half the 604px block, which caps a text bubble cell at half the row width.
            _smsbuilderList.Add(".block_table tr td{ max-width: 302px;word-wrap: break-word;}");
            _smsbuilderList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            _smsbuilderList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            _smsbuilderList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            _smsbuilderList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            _smsbuilderList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");
            _smsbuilderList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            _smsbuilderList.Add(".bg_color2{ background: #e9e9ed;}");
            _smsbuilderList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            // Attachment images are capped at the same 302px as text cells and floated to the
            // bubble's side.
            _smsbuilderList.Add(".right tr td a img { max-width:302px; float:right; }");
            _smsbuilderList.Add(".left tr td a img { max-width:302px; float:left; }");
            _smsbuilderList.Add(".textright { text-align: right; }");
            _smsbuilderList.Add(".block_table > p { margin-bottom: 2px; }");
            _smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// generate message body html
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            // Opens body, wrap and cont. These stay open while message blocks are appended and are
            // closed by GenerateMessageEndHtml.
            _smsbuilderList.Add("<body>");
            _smsbuilderList.Add("<div class=\"wrap\">");
            _smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
            _smsbuilderList.Add("<div class=\"cont\">");
            // The heading is the encoded contact name set in CreateDataContent.
            _smsbuilderList.Add(string.Format("<h1>{0}</h1>", WebUtility.HtmlEncode(smsName)));
        }

        /// <summary>
        /// generate message end html
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            // The first closing div ends cont and the second ends wrap, in reverse order of
            // opening.
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</body></html>");
        }
    }
}
