/*
 * Contract for restoring data to an iOS device or to iCloud, each returning a bool.
 */
namespace RecoveryBLL.Interface
{
    interface IRecoveryDevice
    {
        bool RecoveryiOSDevice();

        bool RecoveryiOSiCloud();
    }
}
