/*
 * Turns one recovered contact into a single CSV row whose 15 cells line up with the header text
 * from CreateCSVFileHeadData. CreateDataContent takes the name from GetFileName and writes the
 * plain fields. It then asks GetContactValueStr for each kind of detail in the header's order, and
 * passes every cell through CovertSpecialChar. Several details of one kind share one cell: entries
 * are joined by "&iad;" and the parts inside an entry by "&iap;".
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text;

using SqliteDAO.Model;
using SqliteDAO.Utility;
using ToolsBag.Tool;

using RecoveryBLL.Utility;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Fills the base class's members for file naming, row content and header text, and reads the
    /// Culture value that the header switch uses.
    /// </summary>
    internal class ContactCSVRecovery : DetailBaseRecovery
    {
        public ContactCSVRecovery(): base()
        {

        }

        

        #region imp base

        public override string GetFileName(DataBaseModel model)
        {
            if (model is ContactModel)
            {
                // Contact names go through RecoveryHelp.CorrectFileName because the same value also names
                // the output file.
                return RecoveryHelp.CorrectFileName(((ContactModel)model).ContactName);
            }
            else
            {
                // Other model types give an empty name, so the name column is left empty.
                return "";
            }
        }

        /// <summary>
        /// 创建CSV格式的数据。
        /// </summary>
        public override List<string> CreateDataContent(DataBaseModel model)
        {
            // The direct cast needs a ContactModel; any other model type throws
            // InvalidCastException here, before GetFileName's empty-name branch could matter.
            ContactModel item = (ContactModel)model;
            // The returned list holds exactly one string, the whole row.
            List<string> dataList = new List<string>();
            
            StringBuilder sb = new StringBuilder();
            string fileName=GetFileName(model);
            // The one name fills First Name, with Last Name and Middle Name empty; a blank field
            // keeps its empty cell, so each row has the 15 columns of CreateCSVFileHeadData.
            sb.Append(CovertSpecialChar(fileName));
            sb.Append(",,,");
            sb.Append(CovertSpecialChar(item.Company));
            sb.Append(",");
            sb.Append(CovertSpecialChar(item.Department));
            sb.Append(",");
            sb.Append(CovertSpecialChar(item.JobTitle));
            sb.Append(",");
            sb.Append(CovertSpecialChar(item.Note));
            sb.Append(",");
            // BirthDay is seconds since 2001-01-01, as the address book keeps it; 0 means none.
            if(item.BirthDay!=0)
            {
                // The date is written as MM-dd-yyyy, the same form GetContactValueStr uses for
                // Date details.
                sb.Append(CovertSpecialChar(CommonTool.GetDateTimeFromTimeStamp2001(item.BirthDay).ToString("MM-dd-yyyy")));
            }
            // The separator is written even when there is no birthday, so the Birthday cell stays
            // empty and later cells keep their column.
            sb.Append(",");
            //Detail：phone, url, email, IM, date, related name
            foreach (ContactContentType type in new[] { ContactContentType.Phone, ContactContentType.URL, ContactContentType.Email, ContactContentType.Service, ContactContentType.Date, ContactContentType.Relation })
            {
                // The array order Phone, URL, Email, Service, Date, Relation matches the header's
                // Phone, Url, Email, Instant Message, Date, Related Name, so Service entries land
                // under Instant Message; reordering either side shifts the columns.
                sb.Append(CovertSpecialChar(GetContactValueStr(item.ContactDetailList, type)));
                sb.Append(",");
            }
            // Address is the last cell and gets no trailing comma, which closes the row at 15
            // cells.
            sb.Append(CovertSpecialChar(GetContactValueStr(item.ContactDetailList, ContactContentType.Address)));
            dataList.Add(sb.ToString());
            return dataList;
        }

        /// <summary>
        /// Every Culture case, default included, returns the same English header, so the column
        /// names do not change with Culture; the 15 names follow the order CreateDataContent
        /// writes.
        /// </summary>
        public string CreateCSVFileHeadData()
        {
            string str = "";
            switch (Culture)
            {
                case "en-US":
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//en
                    break;
                case "de-DE":
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//de
                    break;
                case "ja-JP":
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//jp
                    break;
                case "fr-FR":
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//fr
                    break;
                case "sp-SP":
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//spair
                    break;
                default:
                    str = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";//en
                    break;
            }
            return str;
        }
        #endregion

        #region
        /// <summary>
        /// Joins every detail of the given type, in list order, into one string; a null or empty
        /// list, a type with no entries, or a type with no case gives "". Example: two Phone
        /// entries, home with value 1 and work with value 2, build
        /// "&amp;iad;home&amp;iap;1&amp;iad;work&amp;iap;2", and trimming the lead leaves
        /// "home&amp;iap;1&amp;iad;work&amp;iap;2".
        /// </summary>
        private string GetContactValueStr(List<ContactDetailModel> ValueList, ContactContentType type)
        {
            string ValueStr = "";
            if (ValueList == null || ValueList.Count <= 0) return "";
            switch (type)
            {
                case ContactContentType.Phone:
                case ContactContentType.URL:
                case ContactContentType.Email:
                case ContactContentType.Relation:
                    var labelItems = ValueList.Where(p => { return p.ContentType == type; });
                    if (labelItems != null && labelItems.Count() > 0)
                    {
                        foreach(var detail in labelItems)
                        {
                            ValueStr += "&iad;";
                            ValueStr += detail.Label;
                            ValueStr += "&iap;";
                            ValueStr += detail.Value;
                        }
                        // Each entry starts with "&iad;", which is five characters, so removing
                        // five characters at index 0 leaves separators only between entries.
                        if (ValueStr.StartsWith("&iad;")) ValueStr = ValueStr.Remove(0, 5);
                    }
                    break;
                case ContactContentType.Address:
                    var addressItems = ValueList.Where(p => { return p.ContentType == type; });
                    if (addressItems != null && addressItems.Count() > 0)
                    {
                        foreach (var detail in addressItems)
                        {
                            // An address entry is always seven parts in this fixed order, even
                            // when some are empty, so a reader can split on "&iap;" by position; a
                            // null part adds nothing because string concatenation treats null as
                            // empty.
                            ValueStr += "&iad;";
                            ValueStr += detail.Street;
                            ValueStr += "&iap;";
                            ValueStr += detail.City;
                            ValueStr += "&iap;";
                            ValueStr += detail.PotalCode;
                            ValueStr += "&iap;";
                            ValueStr += detail.State;
                            ValueStr += "&iap;";
                            ValueStr += detail.Country;
                            ValueStr += "&iap;";
                            ValueStr += detail.CountryCode;
                            ValueStr += "&iap;";
                            ValueStr += detail.Value;
                        }
                        if (ValueStr.StartsWith("&iad;")) ValueStr = ValueStr.Remove(0, 5);
                    }
                    break;
                case ContactContentType.Service:
                    var serviceItems = ValueList.Where(p => { return p.ContentType == type; });
                    if (serviceItems != null && serviceItems.Count() > 0)
                    {
                        foreach (var detail in serviceItems)
                        {
                            // Service entries carry three parts, service name, label and value,
                            // one more than the phone-like entries.
                            ValueStr += "&iad;";
                            ValueStr += detail.Service;
                            ValueStr += "&iap;";
                            ValueStr += detail.Label;
                            ValueStr += "&iap;";
                            ValueStr += detail.Value;
                        }
                        if (ValueStr.StartsWith("&iad;")) ValueStr = ValueStr.Remove(0, 5);
                    }
                    break;
                case ContactContentType.Date:
                    var dateItems = ValueList.Where(p => { return p.ContentType == type; });
                    if (dateItems != null && dateItems.Count() > 0)
                    {
                        foreach (var detail in dateItems)
                        {
                            ValueStr += "&iad;";
                            ValueStr += detail.Label;
                            ValueStr += "&iap;";
                            // Dates use the same MM-dd-yyyy form as the Birthday cell.
                            ValueStr += detail.Date.ToString("MM-dd-yyyy");
                        }
                        if (ValueStr.StartsWith("&iad;")) ValueStr = ValueStr.Remove(0, 5);
                    }
                    break;
                default:
                    break;
            }
            return ValueStr;
        }
        #endregion
    }
}
