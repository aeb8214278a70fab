// Stand-in for the platform's Kingdee.BOS.VerificationHelper.UserAmountVerifier: amounts granted by the licence.
// No licence is installed here, so nothing is granted.
namespace Kingdee.BOS.VerificationHelper
{
    public static class UserAmountVerifier
    {
        public static long GetSMSLicenseNumber(Context ctx)
        {
            return 0;
        }
    }
}
