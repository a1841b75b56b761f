/*
 * Checks contact export. vCard writes one card per selected contact, listed or deleted, and CSV
 * writes one file with a header row and one row per selected contact. FillDal builds the shared
 * contacts: Ann with one detail of each kind, Zed unselected, and Bo as a selected deleted
 * contact. Progress, success and failure counts are checked for both formats, and a failed CSV
 * save turns every one of its contacts into a failure.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using System.Text.RegularExpressions;
using Xunit;

namespace RecoveryBLL.Tests
{
    public class ContactExportTests
    {
        /// <summary>
        /// 1990-05-17 at noon UTC, in seconds since 2001-01-01 as the address book keeps it.
        /// </summary>
        private static readonly double BirthDay = (new DateTime(1990, 5, 17, 12, 0, 0, DateTimeKind.Utc) - new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        private static ContactDataDAL FillDal(string note)
        {
            ContactDataDAL dal = new ContactDataDAL(null);
            ContactModel ann = new ContactModel { IsSelected = true, ContactName = "Ann Lee", Company = "Acme, Inc.", Department = "Sales", JobTitle = "Manager", Note = note, BirthDay = BirthDay };
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Phone, Label = "_$!<Mobile>!$_", Value = "+1 555 0100" });
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Email, Value = "ann@example.com" });
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Address, Label = "home", Street = "1 Main St", City = "Springfield", State = "IL", PotalCode = "62701", Country = "USA", CountryCode = "us", Value = "1 Main St Springfield" });
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Date, Label = "_$!<Anniversary>!$_", Date = new DateTime(2010, 6, 1) });
            ann.ContactDetailList.Add(new ContactDetailModel { ContentType = ContactContentType.Service, Service = "Skype", Value = "ann.lee" });
            dal.ContactItemList.Add(ann);
            // Zed is not selected, so no card or row is written for him.
            dal.ContactItemList.Add(new ContactModel { ContactName = "Zed" });
            dal.ContactDelItemList.Add(new ContactModel { IsSelected = true, IsDeleteData = true, ContactName = "Bo" });
            return dal;
        }

        [Fact]
        public void VcfWritesAVCardPerSelectedContact()
        {
            string export = ExportScratch.NewExportFolder();
            ContactDataDAL dal = FillDal("call back\nafter 5; not before");
            // A name too long for the file system: its card is not saved and counts as a failure.
            dal.ContactItemList.Add(new ContactModel { IsSelected = true, ContactName = new string('x', 300) });
            ContactRecovery recovery = new ContactRecovery(dal, RecoveryFormat.VCF) { SourceBackupPath = export };
            List<double> progress = new List<double>();
            recovery.RecoveryProgressEvent += p => progress.Add(p);

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Ann Lee.vcf", "Bo.vcf" }, ExportFolder.Files(RecoveryDataEnum.Contact));
            // Each detail gets its own itemN group in list order. The comma in the company is
            // escaped as a backslash-comma, and the note's line break and semicolon become
            // backslash-n and backslash-semicolon.
            Assert.Equal(new[]
            {
                "BEGIN:VCARD", "VERSION:3.0", "N:;Ann Lee;;;", "FN:Ann Lee", "ORG:Acme\\, Inc.;Sales", "TITLE:Manager", "BDAY:1990-05-17",
                "item1.TEL:+1 555 0100", "item1.X-ABLabel:_$!<Mobile>!$_",
                "item2.EMAIL;TYPE=INTERNET:ann@example.com",
                "item3.ADR:;;1 Main St;Springfield;IL;62701;USA", "item3.X-ABLabel:home", "item3.X-ABADR:us",
                "item4.X-ABDATE:2010-06-01", "item4.X-ABLabel:_$!<Anniversary>!$_",
                "item5.IMPP;X-SERVICE-TYPE=Skype:ann.lee",
                "NOTE:call back\\nafter 5\\; not before", "END:VCARD",
            }, File.ReadAllLines(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Contact), "Ann Lee.vcf")));
            // Three selected contacts (Ann, the long name and Bo) give steps of 100 / 3, shown
            // rounded to two places: 33.33, 66.67, 100.
            Assert.Equal(new[] { 33.33, 66.67, 100.0 }, progress);
            Assert.Equal((2, 1), (recovery.SuccessCount, recovery.FailureCount));
        }

        [Fact]
        public void CsvWritesOneFileWithTheBirthdayAsADate()
        {
            string export = ExportScratch.NewExportFolder();
            // The note carries quotes and a line break, so its cell must come out quoted, with the
            // inner quotes doubled.
            ContactRecovery recovery = new ContactRecovery(FillDal("call \"back\"\nafter 5"), RecoveryFormat.CSV) { SourceBackupPath = export };

            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(new[] { "Contact.csv" }, ExportFolder.Files(RecoveryDataEnum.Contact));
            // A line break inside a quoted cell does not end the row.
            string[] rows = Regex.Split(File.ReadAllText(Path.Combine(ExportFolder.TypeFolder(RecoveryDataEnum.Contact), "Contact.csv")).TrimEnd(), "\n(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
            Assert.Equal(3, rows.Length);
            Assert.StartsWith("First Name,", rows[0]);
            // Each row has the header's 15 columns, with an empty cell for each blank field; the
            // note with a line break and quotes is one quoted cell, and the address's country code
            // and value are apart.
            Assert.Equal("Ann Lee,,,Acme&iac; Inc.,Sales,Manager,\"call \"\"back\"\"\nafter 5\",05-17-1990,_$!<Mobile>!$_&iap;+1 555 0100,,&iap;ann@example.com,Skype&iap;&iap;ann.lee,_$!<Anniversary>!$_&iap;06-01-2010,,1 Main St&iap;Springfield&iap;62701&iap;IL&iap;USA&iap;us&iap;1 Main St Springfield", rows[1]);
            // Bo has only a name, so his row is the name followed by 14 empty cells.
            Assert.Equal("Bo,,,,,,,,,,,,,,", rows[2]);
            Assert.Equal((2, 0), (recovery.SuccessCount, recovery.FailureCount));

            // Points the caches at a fresh export folder before the second run.
            ExportScratch.NewExportFolder();
            recovery = new ContactRecovery(FillDal("call back"), RecoveryFormat.CSV) { SourceBackupPath = export };
            // Another file takes the export's name while the rows are gathered, so the save fails.
            recovery.RecoveryProgressEvent += p => File.WriteAllText(ExportFolder.TypeFolder(RecoveryDataEnum.Contact, "Contact.csv"), "other");
            Assert.False(recovery.StartRecoveryData());
            // A failed save counts both selected contacts as failures and none as successes.
            Assert.Equal((0, 2), (recovery.SuccessCount, recovery.FailureCount));
        }
    }
}
