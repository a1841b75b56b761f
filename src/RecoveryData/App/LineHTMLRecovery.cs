/*
 * Builds the page for one chat, a LineChatModel and its messages, as a list of HTML lines.
 * CreateWDataContent sets the page fields, then appends the head with its CSS, the body opening,
 * one block per message and the closing tags, all into the shared _smsbuilderList that every
 * writer appends to. Each message is a bubble table whose side and colour depend on whether it
 * counts as received; text, image, contact and recording messages each have their own writer.
 * Image and recording files are copied, and contacts saved as .vcf files, into an Attachment
 * folder under the recovery save path, and the page links to the copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RecoveryBLL.Utility;
using SqliteDAO.Model;
using SqliteDAO.Model.AppDataModel;
using SqliteDAO.Utility;
using ToolsBag.SysLog;
using ToolsBag.Tool;

namespace RecoveryBLL.RecoveryData.App
{
	/// <summary>
	/// Its GetFileName and CreateDataContent overrides return empty results; chat pages come from
	/// GetWFileName and CreateWDataContent instead.
	/// </summary>
	internal class LineHTMLRecovery : DetailBaseRecovery
	{
		/// <summary>
		/// Set to "Messages" for each chat and used both in the head title and in the top banner.
		/// </summary>
		private string pageTitle = "";

		private string smsName = "";

		private string smsTime = "";

		/// <summary>
		/// Created anew by each CreateWDataContent call, and the private writers append to it, so
		/// they only work inside that call. A later call replaces the list.
		/// </summary>
		private List<string> _smsbuilderList;

		/// <summary>
		/// The chat name after RecoveryHelp.CorrectFileName; it also serves, HTML-encoded, as the
		/// page heading.
		/// </summary>
		public string GetWFileName(LineChatModel model)
		{
			return RecoveryHelp.CorrectFileName(model.ZNAME);
		}

		/// <summary>
		/// Returns null for a null model, or when MsgModelList is null even though head and body
		/// lines were already built. Otherwise it returns the whole page, one string per line.
		/// </summary>
		public List<string> CreateWDataContent(LineChatModel model)
		{
			if (model != null)
			{
				pageTitle = "Messages";
				smsName = System.Net.WebUtility.HtmlEncode(GetWFileName(model));
				smsTime = model.ZLastMessage.ToString();
				_smsbuilderList = new List<string>();
				// Order matters here: the head reads pageTitle and the body reads smsName, so both
				// must be set first.
				GenerateMessageHeadHtml();
				GenerateMessageBodyHtml();
				string chatPerson = "";
				bool isIMessage = false;
				List<LineMessageModel> msgModelList = model.MsgModelList;
				if (msgModelList == null)
				{
					return null;
				}
				_smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", chatPerson));
				foreach (LineMessageModel item in msgModelList)
				{
					try
					{
						// A zero timestamp gives an empty time and no date line; the same text
						// becomes the bubble caption.
						string timeVal = ConvertContent(FormatDate(item.ZTimeStamp));
						if (item.ZTimeStamp != 0)
						{
							_smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", timeVal));
						}
						// A message counts as received when ZSender is positive or ZSendStatus is
						// 0. Received bubbles sit on the left in grey, and the others on the right
						// in green.
						bool isRead = false;
						if (item.ZSender > 0 || item.ZSendStatus == 0)
						{
							isRead = true;
						}
						string titleVal = timeVal;
						// Type 0 is plain text. It is HTML-encoded, then written before
						// MsgAttachment is ever read.
						if (item.ZContentType == 0)
						{
							CreateMsgTextHtml(System.Net.WebUtility.HtmlEncode(item.MsgText), isIMessage, isRead, titleVal);
							continue;
						}
						LineAttachModel msgAttachment = item.MsgAttachment;
						// Types 1 (image), 13 and 100 (contact), and 3 and 6 (recording) each get
						// a bubble; any other type adds only its date line.
						switch (item.ZContentType)
						{
						case 1:
							// Here titleVal is the attachment title; CreateLineAttHtml uses it
							// only to name the exported copy, not as a caption.
							titleVal = msgAttachment.AttachTitle;
							CreateLineAttHtml(System.Net.WebUtility.HtmlEncode(msgAttachment.AttachLocalPath), msgAttachment.AttachLocalPath, isRead, titleVal);
							break;
						case 13:
						case 100:
							CreateLineContactHtml(isRead, item, titleVal);
							break;
						case 3:
						case 6:
						{
							CreateLineRecordingHtml(isRead, item.ZID, msgAttachment, titleVal);
							break;
						}
						}
					}
					catch (Exception ex)
					{
						// A message that cannot be written, e.g. an attachment message without its attachment
						// record, is left out and logged; the rest of the chat is still written.
						LogMessager.WriteInfo("Create Line message html is error: " + ex.Message);
					}
				}
				GenerateMessageEndHtml();
			}
			return _smsbuilderList;
		}

		/// <summary>
		/// Gives only the time of day as HH:mm:ss, and 0 or any conversion error gives an empty
		/// string. The long is cast to uint first, so only its low 32 bits are used.
		/// </summary>
		private string FormatDate(long date)
		{
			string timeText = string.Empty;
			try
			{
				if (date != 0)
				{
					timeText = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("HH:mm:ss");
					return timeText;
				}
			}
			catch (Exception)
			{
			}
			return timeText;
		}

		/// <summary>
		/// Writes an image bubble whose thumbnail src is the encoded original local path and whose
		/// link points to the copy in the Attachment folder. If the copy fails, the link is empty.
		/// An empty path writes nothing.
		/// </summary>
		private void CreateLineAttHtml(string filePath, string realPath, bool isread, string titleVal)
		{
			if (!string.IsNullOrEmpty(filePath))
			{
				string align = "";
				if (isread)
				{
					align = "left";
				}
				else
				{
					align = "right";
				}
				// The raw path goes to the copy; only the returned export path is HTML-encoded for
				// the href.
				string exportedPath = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(realPath, titleVal));
				string parentClass = "block_table";
				string classSuffix = "";
				if (isread)
				{
					align = "left";
					classSuffix = "2";
				}
				else
				{
					classSuffix = "3";
					parentClass = "cont_block";
					align = "right";
				}
				_smsbuilderList.Add(string.Format("<div class=\"{0}\">", parentClass));
				_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
				_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
				// The bubble is a three-by-three table. Its outer cells carry corner and edge
				// images chosen by classSuffix, and its middle cell holds the content. Received
				// bubbles put the right_mid edge in the left column and sent ones in the right
				// column; the other writers use the same layout.
				_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", classSuffix));
				if (isread)
				{
					_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", classSuffix));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", classSuffix, exportedPath, filePath));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", classSuffix));
				}
				else
				{
					_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", classSuffix));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", classSuffix, exportedPath, filePath));
					_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", classSuffix));
				}
				_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", classSuffix));
				_smsbuilderList.Add("</div></div></div>");
			}
		}

		/// <summary>
		/// Writes a contact bubble that shows the encoded message text beside a contact icon. It
		/// first saves the raw, unencoded text as a .vcf file named after ZID.
		/// </summary>
		private void CreateLineContactHtml(bool isread, LineMessageModel messageItem, string titleVal)
		{
			string align = "";
			string parentClass = "block_table";
			string classSuffix = "";
			if (isread)
			{
				align = "left";
				classSuffix = "2";
			}
			else
			{
				classSuffix = "3";
				parentClass = "cont_block";
				align = "right";
			}
			string msgText = System.Net.WebUtility.HtmlEncode(messageItem.MsgText);
			CreateContactVcf(messageItem.ZID + ".vcf", messageItem.MsgText);
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", parentClass));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", align, titleVal));
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", classSuffix));
			if (isread)
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", classSuffix, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", classSuffix));
			}
			else
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", classSuffix, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", classSuffix));
			}
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", classSuffix));
			_smsbuilderList.Add("</div></div></div>");
		}

		/// <summary>
		/// Writes ContactData to fileName in the Attachment folder, replacing any earlier file, and
		/// returns its full path. It returns an empty string when the name resolves outside the
		/// folder or any write step throws. The folder is created outside the try, so a failure
		/// there reaches the caller.
		/// </summary>
		private string CreateContactVcf(string fileName, string ContactData)
		{
			string result = "";
			string folder = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			try
			{
				result = Path.Combine(folder, fileName);
				// Stops a name built from ZID, such as ..\x.vcf, from writing outside the folder.
				if (!IsPathInFolder(folder, result))
				{
					result = "";
					return result;
				}
				if (File.Exists(result))
				{
					File.Delete(result);
				}
				FileStream fileStream = new FileStream(result, FileMode.Create, FileAccess.ReadWrite);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				streamWriter.Write(ContactData);
				streamWriter.Close();
				fileStream.Close();
				return result;
			}
			catch (Exception)
			{
				result = "";
				return result;
			}
		}

		/// <summary>
		/// Copies sourcePath into the Attachment folder under attTitle, or under the source's own
		/// file name when attTitle is empty, and returns the new path. A missing source, a target
		/// outside the folder or any copy error gives an empty string.
		/// </summary>
		private string CopyAttachmentToExportFolder(string sourcePath, string attTitle)
		{
			string result = "";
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
				string fileName = attTitle;
				if (string.IsNullOrEmpty(fileName))
				{
					fileName = Path.GetFileName(sourcePath);
				}
				result = RecoveryCaches.CreateInstence().CreatFilePath(folder, Tools.TryGetFileNameWithoutExtension(fileName), Tools.TryGetExtension(fileName), true);
				if (!IsPathInFolder(folder, result))
				{
					result = "";
					return result;
				}
				// File.Copy does not overwrite, so an existing target throws and the catch returns
				// an empty result.
				File.Copy(sourcePath, result);
				return result;
			}
			catch
			{
				result = "";
				LogMessager.WriteInfo("Copy WhatsApp or Line Attachment is error.");
				return result;
			}
		}

		/// <summary>
		/// True only when path, resolved to a full path, lies inside folder; the test ignores case.
		/// The appended separator keeps a sibling with a longer name from matching: with root
		/// C:\out\Attachment\, C:\out\Attachment2\a.png fails and C:\out\Attachment\a.png passes.
		/// The folder itself also fails.
		/// </summary>
		private static bool IsPathInFolder(string folder, string path)
		{
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Writes a recording bubble labelled with fileName, which the caller passes as the message
		/// ZID, and links it to the copied attachment. The copy keeps the source's own file name
		/// because the title passed is empty. A null attachmentItem throws here, and the caller's
		/// catch drops the message.
		/// </summary>
		private void CreateLineRecordingHtml(bool isread, string fileName, LineAttachModel attachmentItem, string titleVal)
		{
			string align = "";
			string exportedPath = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(attachmentItem.AttachLocalPath, ""));
			string parentClass = "block_table";
			string classSuffix = "";
			if (isread)
			{
				align = "left";
				classSuffix = "2";
			}
			else
			{
				classSuffix = "3";
				parentClass = "cont_block";
				align = "right";
			}
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", parentClass));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", align, titleVal));
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", classSuffix));
			if (isread)
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", classSuffix, fileName, exportedPath));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", classSuffix));
			}
			else
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", classSuffix));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", classSuffix, fileName, exportedPath));
				_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", classSuffix));
			}
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", classSuffix));
			_smsbuilderList.Add("</div></div></div>");
		}

		/// <summary>
		/// Writes a text bubble; msgText must already be HTML-encoded, as the caller does. Received
		/// messages use suffix 2 on the left. Sent ones use suffix 3 in a cont_block on the right,
		/// or the unsuffixed blue classes when isimessage is true.
		/// </summary>
		private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
		{
			string align = "";
			string parentClass = "block_table";
			string classSuffix = "";
			if (isread)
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
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", parentClass));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			// The caption above the bubble is titleVal, which for text messages is the time text.
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", align, titleVal));
			_smsbuilderList.Add("<br/>");
			_smsbuilderList.Add("<br/>");
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", align));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", classSuffix));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", classSuffix));
			if (isread)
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
		/// Emits the doctype, the head and a fixed style sheet, so pageTitle must be set
		/// beforehand. The bubble images are referenced by relative img/ URLs, so they resolve
		/// against the page's own folder.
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
		/// Opens the body, wrap and cont containers and writes the banner and the chat-name
		/// heading; GenerateMessageEndHtml closes cont and wrap and ends the document.
		/// </summary>
		private void GenerateMessageBodyHtml()
		{
			_smsbuilderList.Add("<body>");
			_smsbuilderList.Add("<div class=\"wrap\">");
			_smsbuilderList.Add(string.Format("<div class=\"top\">{0}</div>", pageTitle));
			_smsbuilderList.Add("<div class=\"cont\">");
			_smsbuilderList.Add(string.Format("<h1>{0}</h1>", smsName));
		}

		private void GenerateMessageEndHtml()
		{
			_smsbuilderList.Add("</div>");
			_smsbuilderList.Add("</div>");
			_smsbuilderList.Add("</body></html>");
		}

		public override string GetFileName(DataBaseModel model)
		{
			return "";
		}

		public override List<string> CreateDataContent(DataBaseModel model)
		{
			return null;
		}
	}
}
