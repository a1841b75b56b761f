using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class VoiceMailDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public VoiceMailDataDAL(string currentBackupPath)
            : base(currentBackupPath, "HomeDomain", "Library/Voicemail/voicemail.db", CreateTablesSql)
        {
        }

        public List<VoiceMailModel> VoiceMailList { get; set; } = new List<VoiceMailModel>();
        public List<VoiceMailModel> AddVoiceMailItems { get; set; } = new List<VoiceMailModel>();
        public List<string> voiceMailAttaList = new List<string>();

        public void InsertRecoverData(List<int> rowIds)
        {
            throw new NotImplementedException();
        }
    }
}
