// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BillClosePolicy: when a write-back closes the whole source bill.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public enum BillClosePolicy
    {
        None = 0,
        EveryRowClosed = 1,
        ByFormula = 2
    }
}
