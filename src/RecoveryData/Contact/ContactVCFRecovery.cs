using System;
using System.Collections.Generic;
using SqliteDAO.Model;

namespace RecoveryBLL.RecoveryData.Contact
{
    /// <summary>
    /// Writes one vCard 3.0 file per contact.
    /// </summary>
    internal class ContactVCFRecovery : DetailBaseRecovery
    {
        public override string GetFileName(DataBaseModel model)
        {
            throw new NotImplementedException();
        }

        public override List<string> CreateDataContent(DataBaseModel model)
        {
            throw new NotImplementedException();
        }
    }
}
