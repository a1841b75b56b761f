/*
 * Renders bookmarks, or history entries when constructed with false, as an HTML list page.
 * GenerateHeadHtml, GenerateBodyHtml and GenerateEndHtml return the page frame, and
 * CreateDataContent returns one list item per record. GenerateHeadHtml sets pageTitle, which the
 * body banner reads, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RecoveryBLL.Interface;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Bookmark
{
	internal class BookmarkHTMLRecovery : DetailBaseRecovery, IRecoveryHTML
	{
		/// <summary>
		/// Chooses both the record type CreateDataContent casts to and the page title; the
		/// parameterless constructor means bookmarks.
		/// </summary>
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

		/// <summary>
		/// The header line shows the local time the page was generated and DataCount from the base
		/// class.
		/// </summary>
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

		/// <summary>
		/// Casts model to BookmarkModel or SafariHistoryModel according to _isBookmark, so any
		/// other type throws InvalidCastException. History entries link to RedirectDistinationUrl.
		/// </summary>
		public override List<string> CreateDataContent(DataBaseModel model)
		{
			string title = "";
			string url = "";
			if (_isBookmark)
			{
				BookmarkModel bookmarkModel = (BookmarkModel)model;
				title = bookmarkModel.Title;
				url = bookmarkModel.Url;
			}
			else
			{
				SafariHistoryModel safariHistoryModel = (SafariHistoryModel)model;
				title = safariHistoryModel.Title;
				url = safariHistoryModel.RedirectDistinationUrl;
			}
			// The shown title is cut to 90 characters plus "..." while the title attribute keeps
			// the full text, so a 100-character title displays as 93 characters.
			List<string> list = new List<string>
			{
				"<li>",
				string.Format("<span title=\"{0}\" >{1}</span>", WebUtility.HtmlEncode(title), WebUtility.HtmlEncode(CharacterEllipsisText(title, 90)))
			};
			// Title and URL are HTML-encoded; only an http or https URL becomes the link, others show as text.
			string href = ((Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) ? WebUtility.HtmlEncode(url) : "#");
			// The link text is the URL cut to 85 characters, and the tooltip holds it whole.
			list.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", href, WebUtility.HtmlEncode(url), WebUtility.HtmlEncode(CharacterEllipsisText(url, 85))));
			list.Add("</li>");
			return list;
		}

		/// <summary>
		/// Every culture case, the default included, returns "Bookmark" when _isBookmark is true
		/// and "SafariHistory" otherwise.
		/// </summary>
		public string GetRecoveryItemName()
		{
			switch (Culture)
			{
			case "en-US":
				if (!_isBookmark)
				{
					return "SafariHistory";
				}
				return "Bookmark";
			case "de-DE":
				if (_isBookmark)
				{
					return "Bookmark";
				}
				return "SafariHistory";
			case "ja-JP":
				if (_isBookmark)
				{
					return "Bookmark";
				}
				return "SafariHistory";
			case "fr-FR":
				if (_isBookmark)
				{
					return "Bookmark";
				}
				return "SafariHistory";
			case "sp-SP":
				if (_isBookmark)
				{
					return "Bookmark";
				}
				return "SafariHistory";
			default:
				if (_isBookmark)
				{
					return "Bookmark";
				}
				return "SafariHistory";
			}
		}

		/// <summary>
		/// Returns text unchanged when it is null or no longer than length. Longer text keeps its
		/// first length characters and gains "...", so with length 5, "abcdefgh" becomes
		/// "abcde...".
		/// </summary>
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
