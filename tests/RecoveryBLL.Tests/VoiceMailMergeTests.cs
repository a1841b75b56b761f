/*
 * Tests that merging voicemails into another backup adds only the selected rows to its voicemail
 * database and copies only their recordings. MergeTestHelper builds both backups, each with a
 * VoiceMail database, and adds recording files whose keys are returned. After the merge, the test
 * looks up the database and each recording in the current backup's index to check what came
 * across.
 */
using RecoveryBLL.RecoveryData;
using SqliteDAO.DeviceData;
using SqliteDAO.Model;
using Xunit;
using static RecoveryBLL.Tests.MergeTestHelper;

namespace RecoveryBLL.Tests
{
    public class VoiceMailMergeTests
    {
        private const string Domain = "HomeDomain";

        [Fact]
        public void MergeCopiesSelectedVoicemailsAndTheirRecordings()
        {
            SetVersions(9, 9);
            // The source backup holds two voicemail rows, and each has a recording file added
            // under its own key.
            string source = BackupWithDb(false, b => new VoiceMailDataDAL(b), Domain, "Library/Voicemail/voicemail.db",
                "INSERT INTO VoiceMail (Id, FileName) VALUES (1, '1.amr'), (2, '2.amr');");
            string firstKey = TestBackup.AddFile(source, false, Domain, "Library/Voicemail/1.amr", FileWith("one"));
            string secondKey = TestBackup.AddFile(source, false, Domain, "Library/Voicemail/2.amr", FileWith("two"));
            // The current backup starts with an empty VoiceMail table.
            string current = BackupWithDb(false, b => new VoiceMailDataDAL(b), Domain, "Library/Voicemail/voicemail.db", "");
            VoiceMailDataDAL dal = new VoiceMailDataDAL(current);
            dal.AddVoiceMailItems.Add(new VoiceMailModel { RowId = 1, IsSelected = true });
            // Row 2 is left unselected, so neither its row nor its recording should reach the
            // current backup.
            dal.AddVoiceMailItems.Add(new VoiceMailModel { RowId = 2 });

            VoiceMailRecovery recovery = new VoiceMailRecovery(dal, RecoveryFormat.CTDevice) { SourceBackupPath = source, CurrentBackupPath = current };
            Assert.True(recovery.StartRecoveryData());

            Assert.Equal(1, recovery.SuccessCount);
            // AssertIndexed checks that the key is listed in the current backup and returns the
            // file path to read.
            string db = AssertIndexed(current, false, Domain, dal.dbKeyName);
            Assert.Equal(new[] { "1.amr" }, Column(db, "SELECT FileName FROM VoiceMail"));
            Assert.Equal("one", File.ReadAllText(AssertIndexed(current, false, Domain, firstKey)));
            // The unselected recording's key must have no file in the current backup.
            Assert.False(File.Exists(Path.Combine(current, secondKey)));
        }
    }
}
