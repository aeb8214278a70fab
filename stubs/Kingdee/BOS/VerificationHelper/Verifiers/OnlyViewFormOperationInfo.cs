// Stand-in for the platform's Kingdee.BOS.VerificationHelper.Verifiers.OnlyViewFormOperationInfo: an operation to be checked against a view-only licence.
namespace Kingdee.BOS.VerificationHelper.Verifiers
{
    public class OnlyViewFormOperationInfo
    {
        public string FormId { get; set; }

        public string OperationName { get; set; }

        public long OperationId { get; set; }

        public string OperationNumber { get; set; }
    }
}
