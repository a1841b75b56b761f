using SqliteDAO.Model;
using System.Collections.Generic;

namespace RecoveryBLL.RecoveryData
{
    /// <summary>
    /// Base for the per-format writers that name the output file and build its text lines for one
    /// record.
    /// </summary>
    public abstract class DetailBaseRecovery
    {
        public int DataCount { get; set; } //统计文本数据行数（非消息数量）
        public string Culture { get; set; } //语言

        public abstract string GetFileName(DataBaseModel model);
        public abstract List<string> CreateDataContent(DataBaseModel model);

        /// <summary>
        /// Replaces commas with "&amp;iac;" so a value does not split a comma-separated row, and
        /// quotes a value with a line break or double quote (doubling its quotes) so it stays one
        /// cell. Null or empty gives "".
        /// </summary>
        public string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str.IndexOfAny(new[] { '"', '\r', '\n' }) < 0 ? str.Replace(",", "&iac;") : "\"" + str.Replace(",", "&iac;").Replace("\"", "\"\"") + "\"";
            }
            return "";
        }

        /// <summary>
        /// Replaces commas with dots, for time text placed in comma-separated rows.
        /// </summary>
        public string CovertSpecialTimeChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str.Replace(",", ".");
            }
            return "";
        }

        /// <summary>
        /// Empty or null content is written as the literal text "Null".
        /// </summary>
        public string ConvertContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }
    }
}
