using System;
using System.Collections.Generic;
using System.Net;
using RecoveryBLL.Interface;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Bookmark
{
	internal class BookmarkHTMLRecovery : DetailBaseRecovery, IRecoveryHTML
	{
		private bool _isBookmark;

		private string pageTitle = "";

		public BookmarkHTMLRecovery()
		{
			_isBookmark = true;
		}

		public BookmarkHTMLRecovery(bool isBookmark)
		{
			_isBookmark = isBookmark;
		}

		public List<string> GenerateHeadHtml()
		{
			pageTitle = GetRecoveryItemName();
			return new List<string>
			{
				"<!DOCTYPE html><html>",
				string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", pageTitle),
				"<style type=\"text/css\">",
				"*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}",
				"body{ background: #eee}",
				".wrap{ width: 700px; margin: 0 auto;}",
				".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}",
				".cont{ background: #fff;}",
				".cont_block{padding:10px  0;}",
				".date{width: 640px; height: 32px; color: #3dc79c; font-size: 12px; font-weight: 12px; line-height: 32px; background: #f6f6f6; padding: 0 18px;}",
				".cont_block ul{ padding:  0 18px; list-style: none;}",
				".cont_block  li{ border-bottom: 1px solid #f4f4f4; padding: 10px 0;}",
				".cont_block  li span{ display: block;   color: #000;}",
				".cont_block  li a{color: #a3a3a3; text-decoration: none;}",
				".cont_block  li a:hover{ color: #3dc79c;}",
				"</style></head>"
			};
		}

		public List<string> GenerateBodyHtml()
		{
			return new List<string>
			{
				"<body>",
				"<div class=\"wrap\">",
				string.Format("<div class=\"top\">{0}</div>", pageTitle),
				"<div class=\"cont\">",
				"<div class=\"cont_block\">",
				string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DataCount),
				"<ul>"
			};
		}

		public List<string> GenerateEndHtml()
		{
			return new List<string>
			{
				"</ul>",
				"</div>",
				"</div>",
				"</div>",
				"</div>"
			};
		}

		public override string GetFileName(DataBaseModel model)
		{
			return "";
		}

		public override List<string> CreateDataContent(DataBaseModel model)
		{
			string text = "";
			string text2 = "";
			if (_isBookmark)
			{
				BookmarkModel bookmarkModel = (BookmarkModel)(object)model;
				text = bookmarkModel.Title;
				text2 = bookmarkModel.Url;
			}
			else
			{
				SafariHistoryModel safariHistoryModel = (SafariHistoryModel)(object)model;
				text = safariHistoryModel.Title;
				text2 = safariHistoryModel.RedirectDistinationUrl;
			}
			List<string> list = new List<string>
			{
				"<li>",
				string.Format("<span title=\"{0}\" >{1}</span>", WebUtility.HtmlEncode(text), WebUtility.HtmlEncode(CharacterEllipsisText(text, 90)))
			};
			// Title and URL are HTML-encoded; only an http or https URL becomes the link, others show as text.
			string text3 = ((Uri.TryCreate(text2, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) ? WebUtility.HtmlEncode(text2) : "#");
			list.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", text3, WebUtility.HtmlEncode(text2), WebUtility.HtmlEncode(CharacterEllipsisText(text2, 85))));
			list.Add("</li>");
			return list;
		}

		public string GetRecoveryItemName()
		{
			string recoveryItemName = "";
			switch (base.Culture)
			{
			case "en-US":
				if (!_isBookmark)
				{
					return recoveryItemName = "SafariHistory";
				}
				return recoveryItemName = "Bookmark";
			case "de-DE":
				if (_isBookmark)
				{
					return recoveryItemName = "Bookmark";
				}
				return recoveryItemName = "SafariHistory";
			case "ja-JP":
				if (_isBookmark)
				{
					return recoveryItemName = "Bookmark";
				}
				return recoveryItemName = "SafariHistory";
			case "fr-FR":
				if (_isBookmark)
				{
					return recoveryItemName = "Bookmark";
				}
				return recoveryItemName = "SafariHistory";
			case "sp-SP":
				if (_isBookmark)
				{
					return recoveryItemName = "Bookmark";
				}
				return recoveryItemName = "SafariHistory";
			default:
				if (_isBookmark)
				{
					return recoveryItemName = "Bookmark";
				}
				return recoveryItemName = "SafariHistory";
			}
		}

		protected string CharacterEllipsisText(string text, int length)
		{
			if (text != null && text.Length > length)
			{
				return text.Substring(0, length) + "...";
			}
			return text;
		}
	}
}
