/*
 * Contract for HTML exporters: an item name, plus the page's head, body and end as line lists.
 */
using System;
using System.Collections.Generic;

namespace RecoveryBLL.Interface
{
    interface IRecoveryHTML
    {
        String GetRecoveryItemName();
        List<String> GenerateHeadHtml();
        List<String> GenerateBodyHtml();
        List<String> GenerateEndHtml();
    }
}
