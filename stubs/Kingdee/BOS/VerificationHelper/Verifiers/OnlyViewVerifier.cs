// Stand-in for the platform's Kingdee.BOS.VerificationHelper.Verifiers.OnlyViewVerifier: the licence check that a user may do more
// than view. No licence server is here, so the check refuses every operation.
namespace Kingdee.BOS.VerificationHelper.Verifiers
{
    public static class OnlyViewVerifier
    {
        public static void Verify(Context ctx, OnlyViewFormOperationInfo info)
        {
            throw new KDException("BOS", string.Format("The licence does not allow the operation {0} of {1}: no licence server is reachable.", info.OperationNumber, info.FormId));
        }
    }
}
