using System.Net;
using System.Text.RegularExpressions;

namespace SqliteDAO.Utility
{
    public static class FilterHTML
    {
        /// <summary>
        /// The text of an HTML fragment: line breaks for br and block ends, tags dropped, entities
        /// decoded.
        /// </summary>
        public static string FilterHTMLText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            string text = Regex.Replace(html, @"<\s*(br|/p|/div|/li|/h\d)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
