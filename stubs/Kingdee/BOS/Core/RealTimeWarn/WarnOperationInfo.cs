// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnOperationInfo: an operation real-time alerts can bind to.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnOperationInfo
    {
        public string Id { get; set; }

        public string OperationId { get; set; }

        public string Code { get; set; }
    }
}
