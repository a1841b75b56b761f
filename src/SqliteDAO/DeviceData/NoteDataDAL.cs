using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace SqliteDAO.DeviceData
{
    public class NoteDataDAL : AbstractData
    {
        private const string CreateTablesSql = "";

        public NoteDataDAL(string currentBackupPath)
            : base(currentBackupPath, "AppDomainGroup-group.com.apple.notes", "NoteStore.sqlite", CreateTablesSql)
        {
        }

        public List<NoteModel> NoteItemList { get; set; } = new List<NoteModel>();
        public List<NoteModel> NoteDelItemList { get; set; } = new List<NoteModel>();
        public List<NoteModel> AddNoteItemList { get; set; } = new List<NoteModel>();
        public List<string> attachmentIdentifierList = new List<string>();
        public string dbLastKeyName;

        public void InsertRecoverData(List<int> rowIds)
        {
            throw new NotImplementedException();
        }

        public void InsertRecovertDeletedData(List<NoteModel> list)
        {
            throw new NotImplementedException();
        }
    }
}
