// Stand-in for the platform's Kingdee.BOS.VerificationHelper.VerificationUtil: licence environment facts; this installation is never a non-encrypted (licence-free) one.
namespace Kingdee.BOS.VerificationHelper
{
    public static class VerificationUtil
    {
        public static bool NonEncrypted
        {
            get { return false; }
        }
    }
}
