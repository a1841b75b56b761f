using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class VoiceMailDataDAL : AbstractData
    {
        /// <summary>
        /// A voicemail's recording sits in the home domain at Library/Voicemail/FileName.
        /// </summary>
        private const string CreateTablesSql = "CREATE TABLE IF NOT EXISTS VoiceMail (Id INTEGER PRIMARY KEY, FileName TEXT);";

        public VoiceMailDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Voicemail/voicemail.db", CreateTablesSql)
        {
        }

        public List<VoiceMailModel> VoiceMailList { get; set; } = new List<VoiceMailModel>();
        public List<VoiceMailModel> AddVoiceMailItems { get; set; } = new List<VoiceMailModel>();
        /// <summary>
        /// Recordings of the merged voicemails, as "~/Library/Voicemail/FileName", for
        /// VoiceMailDeviceRecovery to copy.
        /// </summary>
        public List<string> voiceMailAttaList = new List<string>();

        /// <summary>
        /// Copies the voicemails with the given row ids from the source database, and lists their
        /// recordings.
        /// </summary>
        public void InsertRecoverData(List<int> rowIds)
        {
            SuccessCount += CopyRowsFromSource("VoiceMail", rowIds);
            foreach (string fileName in ReadSourceText("SELECT FileName FROM VoiceMail WHERE Id = @id", rowIds))
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    voiceMailAttaList.Add("~/Library/Voicemail/" + fileName);
                }
            }
        }
    }
}
