/*
 * Merges contacts into the working copy of a backup's address book. InsertRecoverData copies
 * chosen contacts and their detail rows from the source database by id. InsertRecovertDeletedData
 * writes recovered deleted contacts as new rows. Details hang off a contact by PersonId, so each
 * method writes the contact before its details.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class ContactDataDAL : AbstractData
    {
        /// <summary>
        /// A contact's row and one row per detail (phone, e-mail, address, ...), linked by PersonId.
        /// </summary>
        private const string CreateTablesSql =
            "CREATE TABLE IF NOT EXISTS Person (Id INTEGER PRIMARY KEY, Name TEXT, Company TEXT, Department TEXT, " +
            "JobTitle TEXT, Note TEXT, BirthDay REAL);" +
            "CREATE TABLE IF NOT EXISTS PersonDetail (Id INTEGER PRIMARY KEY, " + DetailColumns + ");";
        /// <summary>
        /// Both the PersonDetail schema and the two inserts use this list, so the columns and their
        /// order stay the same. The detail Id is left out, so every inserted detail takes a new id.
        /// </summary>
        private const string DetailColumns =
            "PersonId, ContentType, Label, Value, Street, City, PostalCode, State, Country, CountryCode, Service, Date";

        public ContactDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", CreateTablesSql)
        {
        }

        public List<ContactModel> ContactItemList { get; set; } = new List<ContactModel>();
        public List<ContactModel> ContactDelItemList { get; set; } = new List<ContactModel>();

        /// <summary>
        /// Copies the contacts with the given row ids, with their details, from the source
        /// database. A contact that the current database already holds is left as it is.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            foreach (int rowId in rowIds)
            {
                // A zero count skips both the success count and the detail copy, so a contact that
                // was not copied gains no duplicate detail rows.
                if (CopyRowsFromSource("Person", new[] { rowId }) == 0)
                {
                    continue;
                }
                SuccessCount++;
                // The source file is attached to the working copy so that one statement can copy
                // this contact's details. PersonId keeps its source value, the same rowId used for
                // the contact row.
                ExecuteNonQuery("ATTACH DATABASE @source AS src; INSERT INTO main.PersonDetail (" + DetailColumns + ") SELECT "
                    + DetailColumns + " FROM src.PersonDetail WHERE PersonId = @id;",
                    new SQLiteParameter("@source", sourceDbPath), new SQLiteParameter("@id", rowId));
            }
        }

        /// <summary>
        /// Writes each contact, with its details, as new rows.
        /// </summary>
        public void InsertRecovertDeletedData(List<ContactModel> list)
        {
            foreach (ContactModel contact in list)
            {
                // Each contact adds the row count its insert reports to DelSuccessCount. Its Id is
                // left to SQLite, so it always takes a new one.
                DelSuccessCount += ExecuteNonQuery(
                    "INSERT INTO Person (Name, Company, Department, JobTitle, Note, BirthDay) VALUES (@name, @company, @department, @job, @note, @birthday)",
                    new SQLiteParameter("@name", contact.ContactName), new SQLiteParameter("@company", contact.Company),
                    new SQLiteParameter("@department", contact.Department), new SQLiteParameter("@job", contact.JobTitle),
                    new SQLiteParameter("@note", contact.Note), new SQLiteParameter("@birthday", contact.BirthDay));
                // For example, with contacts 1 to 5 present, the contact gets Id 6 and every
                // detail written here gets PersonId 6. ContentType is stored as its integer value.
                foreach (ContactDetailModel detail in contact.ContactDetailList)
                {
                    // The contact just written has the highest id.
                    ExecuteNonQuery("INSERT INTO PersonDetail (" + DetailColumns + ") VALUES ((SELECT MAX(Id) FROM Person), "
                        + "@type, @label, @value, @street, @city, @postal, @state, @country, @countryCode, @service, @date)",
                        new SQLiteParameter("@type", (int)detail.ContentType), new SQLiteParameter("@label", detail.Label),
                        new SQLiteParameter("@value", detail.Value), new SQLiteParameter("@street", detail.Street),
                        new SQLiteParameter("@city", detail.City), new SQLiteParameter("@postal", detail.PotalCode),
                        new SQLiteParameter("@state", detail.State), new SQLiteParameter("@country", detail.Country),
                        new SQLiteParameter("@countryCode", detail.CountryCode), new SQLiteParameter("@service", detail.Service),
                        new SQLiteParameter("@date", detail.Date));
                }
            }
        }
    }
}
