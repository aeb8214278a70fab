// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintCountControlType: whose limit on prints applies: the bill parameters' or the bill type's.
namespace Kingdee.BOS.Core.NotePrint
{
    public enum PrintCountControlType
    {
        BillHead = 0,
        BillTypeHead = 1
    }
}
