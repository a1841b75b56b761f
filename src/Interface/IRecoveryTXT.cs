using System;
using System.Collections.Generic;

namespace RecoveryBLL.Interface
{
    /// <summary>
    /// Contract for plain-text exporters; WhatsAppTXTRecovery implements it.
    /// </summary>
    interface IRecoveryTXT
    {
        string GetRecoveryItemName();
        List<String> CreateTxtFileHeadData();
    }
}
