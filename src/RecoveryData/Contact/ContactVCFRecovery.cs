using System.Collections.Generic;
using System.Globalization;
using SqliteDAO.Model;
using SqliteDAO.Utility;
using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Writes one vCard 3.0 file per contact. Each detail gets its own group ("item1." and so on),
    /// whose X-ABLabel line carries the detail's label as the address book keeps it.
    /// </summary>
    internal class ContactVCFRecovery : DetailBaseRecovery
    {
        /// <summary>
        /// The contact's name, fit for a file name; empty when there is none.
        /// </summary>
        public override string GetFileName(DataBaseModel model)
        {
            ContactModel contact = model as ContactModel;
            if (contact == null)
            {
                return "";
            }
            return RecoveryHelp.CorrectFileName(contact.ContactName);
        }

        /// <summary>
        /// The lines of the contact's vCard, from BEGIN:VCARD to END:VCARD. Empty fields are left
        /// out.
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            ContactModel contact = (ContactModel)model;
            List<string> lines = new List<string>();
            lines.Add("BEGIN:VCARD");
            lines.Add("VERSION:3.0");
            string name = EscapeText(contact.ContactName);
            lines.Add("N:;" + name + ";;;");
            lines.Add("FN:" + name);
            if (!string.IsNullOrEmpty(contact.Company) || !string.IsNullOrEmpty(contact.Department))
            {
                lines.Add("ORG:" + EscapeText(contact.Company) + ";" + EscapeText(contact.Department));
            }
            if (!string.IsNullOrEmpty(contact.JobTitle))
            {
                lines.Add("TITLE:" + EscapeText(contact.JobTitle));
            }
            if (contact.BirthDay != 0)
            {
                lines.Add("BDAY:" + CommonTool.GetDateTimeFromTimeStamp2001(contact.BirthDay).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            if (contact.ContactDetailList != null)
            {
                int group = 0;
                foreach (ContactDetailModel detail in contact.ContactDetailList)
                {
                    string line = CreateDetailLine(detail);
                    if (line == null)
                    {
                        continue;
                    }
                    group++;
                    string prefix = "item" + group + ".";
                    lines.Add(prefix + line);
                    if (!string.IsNullOrEmpty(detail.Label))
                    {
                        lines.Add(prefix + "X-ABLabel:" + EscapeText(detail.Label));
                    }
                    if (detail.ContentType == ContactContentType.Address && !string.IsNullOrEmpty(detail.CountryCode))
                    {
                        lines.Add(prefix + "X-ABADR:" + EscapeText(detail.CountryCode));
                    }
                }
            }
            if (!string.IsNullOrEmpty(contact.Note))
            {
                lines.Add("NOTE:" + EscapeText(contact.Note));
            }
            lines.Add("END:VCARD");
            return lines;
        }

        /// <summary>
        /// The property line of one detail, without its group; null for a type that has none.
        /// Phone numbers, URLs and service names are written as they are (they are not text
        /// values).
        /// </summary>
        private string CreateDetailLine(ContactDetailModel detail)
        {
            switch (detail.ContentType)
            {
                case ContactContentType.Phone:
                    return "TEL:" + detail.Value;
                case ContactContentType.Email:
                    return "EMAIL;TYPE=INTERNET:" + EscapeText(detail.Value);
                case ContactContentType.URL:
                    return "URL:" + detail.Value;
                case ContactContentType.Address:
                    // ADR parts: post office box; extended address; street; city; region; postal
                    // code; country.
                    return "ADR:;;" + EscapeText(detail.Street) + ";" + EscapeText(detail.City) + ";" +
                        EscapeText(detail.State) + ";" + EscapeText(detail.PotalCode) + ";" + EscapeText(detail.Country);
                case ContactContentType.Date:
                    return "X-ABDATE:" + detail.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case ContactContentType.Relation:
                    return "X-ABRELATEDNAMES:" + EscapeText(detail.Value);
                case ContactContentType.Service:
                    if (string.IsNullOrEmpty(detail.Service))
                    {
                        return "IMPP:" + detail.Value;
                    }
                    return "IMPP;X-SERVICE-TYPE=" + detail.Service + ":" + detail.Value;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A vCard text value: backslash, comma and semicolon are escaped with a backslash and line
        /// breaks become "\n". Null gives "".
        /// </summary>
        private static string EscapeText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return text.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;")
                .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }
}
