using System;
using System.Collections.Generic;

namespace RecoveryBLL.Interface
{
    /// <summary>
    /// Contract for plain-text exporters.
    /// </summary>
    interface IRecoveryTXT
    {
        string GetRecoveryItemName();
        List<String> CreateTxtFileHeadData();
    }
}
