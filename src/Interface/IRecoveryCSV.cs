/*
 * Contract for CSV exporters: the file heading line and the item name.
 */
namespace RecoveryBLL.Interface
{
    interface IRecoveryCSV
    {
        string CreateCSVFileHeadData();

        string GetRecoveryItemName();
    }
}
