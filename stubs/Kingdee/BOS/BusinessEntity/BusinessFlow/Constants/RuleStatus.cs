// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Constants.RuleStatus: whether a rule row may pass its write-back on.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow.Constants
{
    public enum RuleStatus
    {
        CANNOT_WRITE_BACK = 0,
        CAN_WRITE_BACK = 1
    }
}
