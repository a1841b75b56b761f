/*
 * Declares an empty internal class that has no members or behavior.
 */
namespace RecoveryBLL.RecoveryData.VoiceMail
{
    class VoiceMailFileRecovery
    {
    }
}
