/*
 * Checks merging contacts into a device backup. A selected contact is copied by row id together
 * with its PersonDetail rows, and a selected deleted contact is written as a new person with its
 * details. The Details query joins each detail to its person's name, ordered by detail id, so the
 * expected lists show which rows landed and in what order. A merge needs a source backup holding
 * the address book database, while writing deleted contacts in DDTDevice format runs here with no
 * source path.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class ContactMergeTests
    {
        private const string Domain = "HomeDomain";
        private const string DbPath = "Library/AddressBook/AddressBook.sqlitedb";
        private const string Details = "SELECT p.Name || ':' || d.Value FROM PersonDetail d JOIN Person p ON p.Id = d.PersonId ORDER BY d.Id";

        /// <summary>
        /// Builds a selected deleted contact with a single mobile phone detail, to be written from
        /// its fields rather than copied.
        /// </summary>
        private static ContactModel Deleted(string name, string phone)
        {
            ContactModel contact = new ContactModel { IsSelected = true, IsDeleteData = true, ContactName = name };
            contact.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "mobile", Value = phone });
            return contact;
        }

        [Fact]
        public void MergeCopiesSelectedContactsWithTheirDetailsAndWritesDeletedOnes()
        {
            SetVersions(9, 9);
            string source = BackupWithDb(false, b => new ContactDataDAL(b), Domain, DbPath,
                "INSERT INTO Person (Id, Name) VALUES (1, 'Ann'), (2, 'Bob');" +
                "INSERT INTO PersonDetail (PersonId, Value) VALUES (1, '111'), (2, '222'), (1, 'ann@mail');");
            string current = BackupWithDb(false, b => new ContactDataDAL(b), Domain, DbPath,
                "INSERT INTO Person (Id, Name) VALUES (7, 'Cid'); INSERT INTO PersonDetail (PersonId, Value) VALUES (7, '777');");
            ContactDataDAL dal = new ContactDataDAL(current);
            dal.ContactItemList.Add(new ContactModel { RowId = 1, IsSelected = true });
            dal.ContactItemList.Add(new ContactModel { RowId = 2 });
            // A deleted contact can sit in ContactItemList too, and the merge writes it alongside
            // the copied rows.
            dal.ContactItemList.Add(Deleted("Dan", "444"));

            ContactRecovery recovery = new ContactRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(2, recovery.SuccessCount);
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            // Ann's two details follow Cid's existing one in order; Bob is not selected, so his
            // detail is absent.
            Assert.Equal(new[] { "Cid:777", "Ann:111", "Ann:ann@mail", "Dan:444" }, Column(db, Details));
        }

        [Fact]
        public void MergeIsRefusedWithoutASourceBackupOrItsDatabase()
        {
            SetVersions(10, 10);
            string current = BackupWithDb(true, b => new ContactDataDAL(b), Domain, DbPath, "");
            // A null source path and a source backup without the database are both refused.
            foreach (string source in new[] { null, TestBackup.Create(true) })
            {
                ContactDataDAL dal = new ContactDataDAL(current);
                dal.ContactItemList.Add(Deleted("Dan", "444"));
                ContactRecovery recovery = new ContactRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
                Assert.False(recovery.StartRecoveryData());
                Assert.Equal(0, recovery.SuccessCount);
            }
            // Neither refused run wrote Dan, so Person stays empty.
            Assert.Empty(Column(AssertIndexed(current, true, Domain, new ContactDataDAL(null).dbKeyName), "SELECT Name FROM Person"));
        }

        [Fact]
        public void DeletedContactsAreWrittenWithTheirDetails()
        {
            SetVersions(10, 10);
            string current = BackupWithDb(true, b => new ContactDataDAL(b), Domain, DbPath, "INSERT INTO Person (Id, Name) VALUES (3, 'Cid');");
            ContactDataDAL dal = new ContactDataDAL(current);
            dal.ContactDelItemList.Add(Deleted("Dan", "444"));
            // Not selected, so it is neither written nor counted.
            dal.ContactDelItemList.Add(new ContactModel { ContactName = "Not selected" });

            ContactRecovery recovery = new ContactRecovery(dal, RecoveryFormat.DDTDevice) { CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            string db = AssertIndexed(current, true, Domain, dal.dbKeyName);
            // Cid has no detail rows, so only Dan's phone appears.
            Assert.Equal(new[] { "Dan:444" }, Column(db, Details));
        }
    }
}
