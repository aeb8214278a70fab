// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WriteBackOpType: the bill operation a business-flow write-back runs for.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public enum WriteBackOpType
    {
        Draft,
        Save,
        Delete,
        Audit,
        UnAudit,
        Close,
        UnClose,
        Cancel,
        WriteToDown
    }
}
