// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BreakFlowResult: whether breaking business-flow links succeeded, and why not.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BreakFlowResult
    {
        public bool IsSuccess { get; set; } = true;

        public string Message { get; set; }
    }
}
