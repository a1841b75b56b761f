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
	internal class LineHTMLRecovery : DetailBaseRecovery
	{
		private string pageTitle = "";

		private string smsName = "";

		private string smsTime = "";

		private List<string> _smsbuilderList;

		public string GetWFileName(LineChatModel model)
		{
			return RecoveryHelp.CorrectFileName(model.ZNAME);
		}

		public List<string> CreateWDataContent(LineChatModel model)
		{
			if (model != null)
			{
				pageTitle = "Messages";
				smsName = System.Net.WebUtility.HtmlEncode(GetWFileName(model));
				smsTime = model.ZLastMessage.ToString();
				_smsbuilderList = new List<string>();
				GenerateMessageHeadHtml();
				GenerateMessageBodyHtml();
				string value = "";
				bool isCallList = false;
				List<LineMessageModel> msgModelList = model.MsgModelList;
				if (msgModelList == null)
				{
					return null;
				}
				_smsbuilderList.Add(string.Format("<p class=\"imessage\">{0}</p>", value));
				foreach (LineMessageModel item in msgModelList)
				{
					try
					{
						string text2 = ConvertContent(FormatDate((long)item.ZTimeStamp));
						if (item.ZTimeStamp != 0m)
						{
							_smsbuilderList.Add(string.Format("<p class=\"date\">{0}</p>", text2));
						}
						bool flag = false;
						if (item.ZSender > 0 || item.ZSendStatus == 0)
						{
							flag = true;
						}
						string titleVal = "";
						titleVal = text2;
						if (item.ZContentType == 0)
						{
							CreateMsgTextHtml(System.Net.WebUtility.HtmlEncode(item.MsgText), isCallList, flag, titleVal);
							continue;
						}
						LineAttachModel msgAttachment = item.MsgAttachment;
						switch (item.ZContentType)
						{
						case 1:
							titleVal = msgAttachment.AttachTitle;
							CreateLineAttHtml(System.Net.WebUtility.HtmlEncode(msgAttachment.AttachLocalPath), msgAttachment.AttachLocalPath, flag, titleVal);
							break;
						case 13:
						case 100:
							CreateLineContactHtml(flag, item, titleVal);
							break;
						case 3:
						case 6:
						{
							string zID = item.ZID;
							CreateLineRecordingHtml(flag, zID, msgAttachment, titleVal);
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

		private string FormatDate(long date)
		{
			string empty = string.Empty;
			try
			{
				if (date != 0)
				{
					empty = CommonTool.GetDateTimeFromTimeStamp2001((uint)date).ToString("HH:mm:ss");
					return empty;
				}
			}
			catch (Exception)
			{
			}
			return empty;
		}

		private void CreateLineAttHtml(string filePath, string realPath, bool isread, string titleVal)
		{
			if (!string.IsNullOrEmpty(filePath))
			{
				string text = "";
				if (isread)
				{
					text = "left";
				}
				else
				{
					text = "right";
				}
				string text2 = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(realPath, titleVal));
				string text3 = "block_table";
				string text4 = "";
				if (isread)
				{
					text = "left";
					text4 = "2";
				}
				else
				{
					text4 = "3";
					text3 = "cont_block";
					text = "right";
				}
				_smsbuilderList.Add(string.Format("<div class=\"{0}\">", text3));
				_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
				_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", text));
				_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", text4));
				if (isread)
				{
					_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", text4));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", text4, text2, filePath));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", text4));
				}
				else
				{
					_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", text4));
					_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{1}\" target=\"_blank\"><img src=\"{2}\" /></a></td>", text4, text2, filePath));
					_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", text4));
				}
				_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", text4));
				_smsbuilderList.Add("</div></div></div>");
			}
		}

		private void CreateLineContactHtml(bool isread, LineMessageModel attachmentItem, string titleVal)
		{
			string text = "";
			string text2 = "block_table";
			string text3 = "";
			if (isread)
			{
				text = "left";
				text3 = "2";
			}
			else
			{
				text3 = "3";
				text2 = "cont_block";
				text = "right";
			}
			string msgText = System.Net.WebUtility.HtmlEncode(attachmentItem.MsgText);
			CreateContactVcf(attachmentItem.ZID + ".vcf", attachmentItem.MsgText);
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", text2));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", text, titleVal));
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", text));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", text3));
			if (isread)
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", text3));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", text3, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", text3));
			}
			else
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", text3));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><img src=\"img/contact.png\" /><span>{1}</span></td>", text3, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", text3));
			}
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", text3));
			_smsbuilderList.Add("</div></div></div>");
		}

		private string CreateContactVcf(string fileName, string ContactData)
		{
			string result = "";
			string text = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			try
			{
				result = Path.Combine(text, fileName);
				if (!IsPathInFolder(text, result))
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

		private string CopyAttachmentToExportFolder(string sourcePath, string attTitle)
		{
			string result = "";
			string text = Path.Combine(RecoveryCaches.CreateInstence().SaveRecoveryPath, "Attachment");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			try
			{
				if (!File.Exists(sourcePath))
				{
					return "";
				}
				string text2 = attTitle;
				if (string.IsNullOrEmpty(text2))
				{
					text2 = Path.GetFileName(sourcePath);
				}
				result = RecoveryCaches.CreateInstence().CreatFilePath(text, Tools.TryGetFileNameWithoutExtension(text2), Tools.TryGetExtension(text2), true);
				if (!IsPathInFolder(text, result))
				{
					result = "";
					return result;
				}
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

		private static bool IsPathInFolder(string folder, string path)
		{
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		private void CreateLineRecordingHtml(bool isread, string fileName, LineAttachModel attachmentItem, string titleVal)
		{
			string text = "";
			string text2 = System.Net.WebUtility.HtmlEncode(CopyAttachmentToExportFolder(attachmentItem.AttachLocalPath, ""));
			string text3 = "block_table";
			string text4 = "";
			if (isread)
			{
				text = "left";
				text4 = "2";
			}
			else
			{
				text4 = "3";
				text3 = "cont_block";
				text = "right";
			}
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", text3));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", text, titleVal));
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", text));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", text4));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", text4));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", text4));
			if (isread)
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", text4, fileName, text2));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", text4));
			}
			else
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", text4));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"><a href=\"{2}\" target=\"_blank\"><img src=\"img/voice.png\" /><span>{1}</span></a></td>", text4, fileName, text2));
				_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", text4));
			}
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", text4));
			_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", text4));
			_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", text4));
			_smsbuilderList.Add("</div></div></div>");
		}

		private void CreateMsgTextHtml(string msgText, bool isimessage, bool isread, string titleVal)
		{
			string text = "";
			string text2 = "block_table";
			string text3 = "";
			if (isread)
			{
				text = "left";
				text3 = "2";
			}
			else
			{
				if (isimessage)
				{
					text3 = "";
				}
				else
				{
					text3 = "3";
					text2 = "cont_block";
				}
				text = "right";
			}
			_smsbuilderList.Add(string.Format("<div class=\"{0}\">", text2));
			_smsbuilderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
			_smsbuilderList.Add(string.Format("<p class=\"info\"><span class=\"{0}\">{1}</span></p>", text, titleVal));
			_smsbuilderList.Add("<br/>");
			_smsbuilderList.Add("<br/>");
			_smsbuilderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", text));
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_top{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td class=\"right_top{0}\"></td></tr>", text3));
			if (isread)
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", text3));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", text3, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", text3));
			}
			else
			{
				_smsbuilderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", text3));
				_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\" maxwidth=\"330\">{1}</td>", text3, msgText));
				_smsbuilderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>", text3));
			}
			_smsbuilderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>", text3));
			_smsbuilderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", text3));
			_smsbuilderList.Add("</div></div></div>");
		}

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
