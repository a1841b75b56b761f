/*
 * Lists the output targets an export can use, numbered implicitly from zero.
 */
namespace RecoveryBLL.RecoveryData
{
    public enum RecoveryFormat
    {
        HTML,
        TEXT,
        VCF,
        CSV,
        PDF,
        File,
        CTDevice,
        DDTDevice,
    }
}
