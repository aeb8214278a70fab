// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.WriteBackOpType: the bill operation a business-flow write-back runs for.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public enum WriteBackOpType
    {
        // Numbered from 1: a tracker whose operation is not yet set (0) is in none of them.
        Draft = 1,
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
