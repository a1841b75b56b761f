using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class ContactDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public ContactDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/AddressBook/AddressBook.sqlitedb", CreateTablesSql)
        {
        }

        public List<ContactModel> ContactItemList { get; set; } = new List<ContactModel>();
        public List<ContactModel> ContactDelItemList { get; set; } = new List<ContactModel>();
    }
}
