/*
 * Turns one WhatsApp chat session into a standalone HTML page, returned as a list of lines to be
 * written in order. CreateWDataContent resets the shared line list and appends the page head with
 * an inline stylesheet, then the opening of the body, then one bubble per message, and finally the
 * closing tags. Each bubble helper appends nested divs and a three-row table. The table's cell
 * classes pick left-side or right-side corner images from the stylesheet, depending on whether the
 * device owner sent the message. Contact cards are written out as .vcf files, and recordings and
 * image-like attachments are copied into an Attachment folder under the recovery save path. The
 * bubbles link to those files.
 */
using SqliteDAO.Model.AppDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using ToolsBag.Tool;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.App
{
    /// <summary>
    /// Page builder whose fields hold the state of the page being built, so one instance builds one
    /// page at a time, and each CreateWDataContent call replaces the previous page's state.
    /// </summary>
    class WhatsAppHTMLRecovery:DetailBaseRecovery
    {
        /// <summary>
        /// Title used both in the &lt;title&gt; tag and in the top bar; it is set to "Messages" for
        /// each page before the head is generated.
        /// </summary>
        private string pageTitle = "";
        /// <summary>
        /// HTML-encoded chat name, shown as the page's h1 heading.
        /// </summary>
        private string smsName = "";
        private string smsTime = "";

        /// <summary>
        /// Collects the page's lines. CreateWDataContent creates a fresh list for each chat, and
        /// every Generate and Create helper appends to it, so none of the helpers can run before
        /// that list exists.
        /// </summary>
        private List<string> _smsbuilderList = null;

        /// <summary>
        /// Chat name passed through RecoveryHelp.CorrectFileName. WhatsAppRecovery uses it as the
        /// export file name, and, HTML-encoded, it also becomes the page heading.
        /// </summary>
        public string GetWFileName(ChatSessionModel model)
        {
            return RecoveryHelp.CorrectFileName(model.ChatName);
        }

        /// <summary>
        /// Builds the full page for one chat. It returns null when the chat has no message list.
        /// When model is null, it returns the list left from the previous call, or null on the
        /// first call. Otherwise the list always ends with the closing tags, even if some messages
        /// failed.
        /// </summary>
        public List<string> CreateWDataContent(ChatSessionModel model)
        {
            if (model!=null)
            {
                // Must be set before GenerateMessageHeadHtml and GenerateMessageBodyHtml, which
                // read pageTitle and smsName.
                pageTitle = "Messages";
                smsName = System.Net.WebUtility.HtmlEncode(GetWFileName(model));
                smsTime = model.LastMessageDate.ToString();
                _smsbuilderList = new List<string>();
                // Order matters: first the head with the stylesheet, then the opening body and
                // wrapper divs, then the message bubbles, then GenerateMessageEndHtml, which
                // closes the two divs opened here.
                GenerateMessageHeadHtml();
                GenerateMessageBodyHtml();
                string chatPerson = "";
                bool isIMessage = false;

                List<WAMessageModel> list = model.MsgModelList;
                if (list == null)
                {
                    // The head and body lines already added are dropped with this null;
                    // WhatsAppRecovery logs the failure and skips that chat's file.
                    return null;
                }


                // Writes the centered separator paragraph, styled by .imessage, before the first
                // message.
                _smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", chatPerson));
                foreach (WAMessageModel item in list)
                {
                    try
                    {
                        // IsFromMe equal to 1 marks a sent message; any other value counts as
                        // received. Received messages go on the left and use class suffix 2. For
                        // example, IsFromMe 0 gives isread true and suffix 2, while IsFromMe 1
                        // gives the right side and suffix 3.
                        bool isread = item.IsFromMe == 1 ? false : true;
                        // This conversion runs inside the per-message try, so if it throws, the
                        // catch logs the error and drops only this message.
                        DateTime time = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001((double)item.MsgDate);
                        string titleVal = "";
                        string timeVal = time.ToString("HH:mm:ss");
                        //群聊状态，显示联系人
                        if (model.SessionType != ChatSessionType.NormalSession)
                        {
                            // For example, a group message sent at 14:03:22 gets a header made of
                            // PushName, a space and "14:03:22", while a one-to-one chat shows only
                            // "14:03:22".
                            titleVal = item.PushName + " " + timeVal;
                        }
                        else
                        {
                            titleVal = timeVal;
                        }
                        // Encoded once here because the bubble helpers put titleVal into the
                        // markup without encoding it again.
                        titleVal = System.Net.WebUtility.HtmlEncode(titleVal);

                        if (item.MessageType == MessageTypeEnum.Text)
                        {
                            #region text
                            // A zero MsgDate skips the date paragraph; otherwise the full date and
                            // time line comes before the bubble. If the conversion throws,
                            // showTime stays null and string.Format writes an empty paragraph.
                            if (item.MsgDate != decimal.Zero)
                            {
                                DateTime? showTime = null;
                                try
                                {
                                    showTime = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001((double)item.MsgDate);
                                }
                                catch (Exception)
                                {
                                    showTime = null;
                                }

                                _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", showTime));
                            }
                            // The text is HTML-encoded before the call because CreateMsgTextHtml
                            // puts msgText into a table cell as it is.
                            CreateMsgTextHtml(System.Net.WebUtility.HtmlEncode(item.MsgText), isIMessage, isread, titleVal);
                            #endregion

                        }
                        else
                        {
                            #region Other Though Attachment

                            // Non-text messages need an attachment record; without one, nothing is
                            // written for the message, not even its date line.
                            WAmessageAttachModel attachmentItem = item.GetMsgAttachmentItem();
                            if (attachmentItem!=null)
                            {
                                if (item.MsgDate != decimal.Zero)
                                {
                                    DateTime? showTime = null;
                                    try
                                    {
                                        showTime = SqliteDAO.Utility.CommonTool.GetDateTimeFromTimeStamp2001((double)item.MsgDate);
                                    }
                                    catch (Exception)
                                    {
                                        showTime = null;
                                    }

                                    _smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", showTime));
                                }
                                // Contact, Recording and the four image-like types each choose a
                                // bubble helper; any other type gets only the date paragraph.
                                switch (item.MessageType)
                                {
                                    case MessageTypeEnum.Contact://联系人名片
                                        CreateWhatAppsContactHtml(isread, attachmentItem, titleVal);
                                        break;
                                    case MessageTypeEnum.Recording://录音
                                        // The recording's label is the message time plus the
                                        // extension taken from the attachment's local path, so two
                                        // recordings from the same second share a label.
                                        string fileName = time.ToString("HH:mm:ss");
                                        CreateWhatAppsRecordingHtml(isread, fileName + Tools.TryGetExtension(attachmentItem.RealAttachLocalPath), attachmentItem, titleVal);
                                        break;
                                    case MessageTypeEnum.Pic://图片
                                    case MessageTypeEnum.Movies://影片
                                    case MessageTypeEnum.Others://目前其他的附件也按照图片方式显示
                                    case MessageTypeEnum.Position://定位地图
                                        // RealPath, encoded, becomes the img src, while
                                        // RealAttachLocalPath is copied into the export folder and
                                        // becomes the link target. AttachRemark, encoded, is shown
                                        // as a caption row when it is not empty.
                                        CreateWhatAppsAttHtml(System.Net.WebUtility.HtmlEncode(attachmentItem.RealPath), attachmentItem.RealAttachLocalPath, isread, titleVal, System.Net.WebUtility.HtmlEncode(attachmentItem.AttachRemark));
                                        break;
                                    default:
                                        break;
                                }
                            }

                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // A message that cannot be written is left out and logged; the rest of the chat is still written.
                        ToolsBag.SysLog.LogMessager.WriteInfo("Create WhatsApp message html is error: " + ex.Message);
                    }
                }


                GenerateMessageEndHtml();
            }

            return _smsbuilderList;
        }
        #region WhatsApp

        /// <summary>
        /// Appends an image bubble whose picture links to the exported copy of realPath. An empty
        /// filePath adds nothing, so such a message shows only its date line.
        /// </summary>
        private void CreateWhatAppsAttHtml(string filePath, string realPath, bool isread, string titleVal, string msgText)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            string round_position = "";
            if (isread)
            {
                round_position = "left";
            }
            else
            {
                round_position = "right";
            }

            // Empty when the source file is missing or the copy fails, which leaves the link with
            // an empty href.
            string str = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(realPath));

            // Suffix "2" selects the classes ending in 2 (left_top2, bg_color2, right_mid2 and so
            // on), and "3" selects those ending in 3. Only sent bubbles use cont_block as the
            // outer div class.
            string contBlock = "block_table";
            string _code = "";

            if (isread)
            {
                round_position = "left";
                _code = "2";//灰色
            }
            else
            {
                _code = "3";//绿色
                contBlock = "cont_block";
                round_position = "right";
            }

            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", contBlock));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", round_position, titleVal));
            _smsbuilderList.Add("<br/>");
            _smsbuilderList.Add("<br/>");

            // Three-row table: the top corners, then the content row, then the bottom corners. The
            // right_mid side cell sits before the content for received bubbles and after it for
            // sent ones.
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", round_position));

            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>",_code));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", _code));

            if (isread) {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", _code,str, filePath));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", _code));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", _code, str, filePath));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", _code));
            }

            // The caption row follows the image row inside the same table and uses the same side
            // and background classes as received bubbles.
            if (!string.IsNullOrEmpty(msgText))
            {
                _smsbuilderList.Add("<br/>");
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", _code,msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", _code));
            }
            // The bottom corner row closes the table. Then three divs close: the outer div and the
            // two block_table divs opened above.
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>",_code));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", _code));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Appends a contact-card bubble that links to a .vcf file written from the attachment's
        /// vCard text. Its label is the card name plus ".vcf".
        /// </summary>
        private void CreateWhatAppsContactHtml(bool isread, WAmessageAttachModel attachmentItem, string titleVal)
        {
            string round_position = "";
           
            string contBlock = "block_table";
            string _code = "";
            if (isread)
            {
                round_position = "left";
                _code = "2";//灰色
            }
            else
            {
                _code = "3";//绿色
                contBlock = "cont_block";
                round_position = "right";
            }

            string fileName = System.Net.WebUtility.HtmlEncode(attachmentItem.AttachVcardName+".vcf");
            // Empty string when the file could not be written; the bubble is still added, with an
            // empty href.
            string vcfPath = CreateContactVcf(attachmentItem.AttachVcardName, attachmentItem.AttachVcardString);
        
            string str= System.Net.WebUtility.HtmlEncode(vcfPath);


            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", contBlock));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", round_position, titleVal));
            _smsbuilderList.Add("<br/>");
            _smsbuilderList.Add("<br/>");

            ////content
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", round_position));

            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", _code));

            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", _code));
                // The link text is the encoded label, the href is the encoded vcf path, and the
                // icon is img/contact.png. That icon is resolved relative to the page, like the
                // corner images.
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/contact.png\" /><span>{1}</span></a></td>", _code, fileName, str));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", _code));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/contact.png\" /><span>{1}</span></a></td>", _code, fileName, str));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", _code));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", _code));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Writes ContactData to a .vcf file in the Attachment folder under the recovery save path
        /// and returns its full path. If any step inside the try fails, it returns an empty string
        /// instead. The folder is created first, outside the try.
        /// </summary>
        private string CreateContactVcf(string fileName, string ContactData)
        {
            string savePath = "";
            string folder = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                // The path comes from RecoveryCaches.CreatFilePath. Any file already at that path
                // is deleted, so the new card replaces it.
                savePath = RecoveryCaches.CreateInstence().CreatFilePath(folder, fileName, ".vcf", true);
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                //Create vcard file
                FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.ReadWrite);
                // The writer uses StreamWriter's default encoding. Closing the writer flushes the
                // text before the stream itself is closed.
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(ContactData);
                sw.Close();
                fs.Close();
            }
            catch (Exception)
            {
                savePath = "";
            }

            return savePath;
        }

        /// <summary>
        /// Copies an attachment into the Attachment folder under the recovery save path and returns
        /// the destination path. It returns an empty string for an empty path, a missing source or
        /// a failed copy; only the failed copy is logged.
        /// </summary>
        private string CopyAttachmentToExportFolder(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                return "";
            }

            string _desPath = "";
            string folder = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            try
            {
                if (!File.Exists(sourcePath))
                {
                    return "";
                }
                string fileName = Path.GetFileName(sourcePath);
                // Name and extension are passed separately to CreatFilePath. File.Copy is called
                // without overwrite, so an existing file at the destination makes it throw, which
                // ends in the catch.
                _desPath = RecoveryCaches.CreateInstence().CreatFilePath(folder, Tools.TryGetFileNameWithoutExtension(fileName), Tools.TryGetExtension(fileName), true);

                File.Copy(sourcePath, _desPath);
            }
            catch
            {
                _desPath = "";
                ToolsBag.SysLog.LogMessager.WriteInfo("Copy WhatsApp or Skype Attachment is error.");
            }

            return _desPath;
        }

        /// <summary>
        /// Appends a voice bubble showing img/voice.png and the given label. It links to the
        /// exported copy of the attachment's local file.
        /// </summary>
        private void CreateWhatAppsRecordingHtml(bool isread, string fileName, WAmessageAttachModel attachmentItem, string titleVal)
        {           
            string round_position = "";
            string realPath = attachmentItem.RealAttachLocalPath;
            // The copy happens before any markup is added, so a failed copy still produces a
            // bubble, with an empty href.
            string str = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(realPath));

            string contBlock = "block_table";//内容块
            string _code = "";
           
            if (isread)
            {
                round_position = "left";
                _code = "2";//灰色
            }
            else
            {
                _code = "3";//绿色
                contBlock = "cont_block";
                round_position = "right";
            }

            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", contBlock));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", round_position, titleVal));
            _smsbuilderList.Add("<br/>");
            _smsbuilderList.Add("<br/>");

            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", round_position));

            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", _code));

            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", _code, fileName, str));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", _code));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", _code, fileName, str));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", _code));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", _code));
            _smsbuilderList.Add("</div></div></div>");
        }

        /// <summary>
        /// Appends a text bubble. Received messages use suffix 2 on the left. Sent messages go on
        /// the right and use suffix 3 with the cont_block outer div, except when isimessage is
        /// true. In that case the unsuffixed classes are used, with the blue .bg_color background,
        /// and the outer div stays block_table.
        /// </summary>
        private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
        {
            string round_position = "";
            string contBlock = "block_table";
            string _code = "";
            if (isread)
            {
                round_position = "left";
                _code = "2";//灰色
            }
            else
            {
                if (isimessage)
                {
                    _code = "";
                }
                else
                {
                    _code = "3";//绿色
                    contBlock = "cont_block";
                }
                round_position = "right";
            }

            _smsbuilderList.Add(string.Format("<div class=\"{0}\">", contBlock));
            _smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            _smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", round_position, titleVal));
            _smsbuilderList.Add("<br/>");
            _smsbuilderList.Add("<br/>");
            _smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", round_position));

            _smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", _code));

            if (isread)
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", _code));
                // Cell width is limited by the stylesheet rule .block_table tr td, which sets
                // max-width to 302px.
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", _code,msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", _code));
            }
            else
            {
                _smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", _code));
                _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", _code,msgText));
                _smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", _code));
            }
            _smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", _code));
            _smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", _code));
            _smsbuilderList.Add("</div></div></div>");

        }

        #endregion

        /// <summary>
        /// Opens the document and embeds the whole stylesheet. All corner and side backgrounds are
        /// relative img/ URLs, so the bubbles are drawn only when an img folder sits beside the
        /// page.
        /// </summary>
        private void GenerateMessageHeadHtml()
        {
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
            _smsbuilderList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            _smsbuilderList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");
            _smsbuilderList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            _smsbuilderList.Add(".right{ float: right;}");
            _smsbuilderList.Add(".left{ float: left;}");
            _smsbuilderList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            _smsbuilderList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            _smsbuilderList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            _smsbuilderList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");
            // block_table is 604px wide inside the 640px wrap, and each of its cells is capped at
            // half that width.
            _smsbuilderList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            _smsbuilderList.Add(".block_table tr td{ max-width: 302px;}");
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
            _smsbuilderList.Add("</style></head>");
        }

        /// <summary>
        /// Opens the body, the 640px wrap div and the white content div, then writes the top bar
        /// with pageTitle and the chat-name heading.
        /// </summary>
        private void GenerateMessageBodyHtml()
        {
            _smsbuilderList.Add("<body>");
            _smsbuilderList.Add("<div class=\"wrap\">");
            _smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
            _smsbuilderList.Add("<div class=\"cont\">");
            _smsbuilderList.Add(string.Format("<h1>{0}</h1>", smsName));
        }

        /// <summary>
        /// Closes the content and wrap divs opened by GenerateMessageBodyHtml, then the body and
        /// html elements.
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</div>");
            _smsbuilderList.Add("</body></html>");
        }

        /// <summary>
        /// Base-class entry point, which returns an empty name here, while CreateDataContent
        /// returns null. Pages are built only through GetWFileName and CreateWDataContent.
        /// </summary>
        public override string GetFileName(SqliteDAO.Model.DataBaseModel model)
        {
            return "";
        }

        public override List<string> CreateDataContent(SqliteDAO.Model.DataBaseModel model)
        {
            return null;
        }
    }
}
