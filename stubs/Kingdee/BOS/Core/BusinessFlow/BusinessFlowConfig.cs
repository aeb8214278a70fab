// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BusinessFlowConfig: business-flow settings; a number of months to keep data before archiving is at least one.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public static class BusinessFlowConfig
    {
        public static int CorrectArchiveMonthNum(int monthNum)
        {
            return monthNum < 1 ? 1 : monthNum;
        }
    }
}
