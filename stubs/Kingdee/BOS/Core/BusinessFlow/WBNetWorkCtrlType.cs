// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WBNetWorkCtrlType: whether a write-back rule locks its source rows through business-flow network control.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public enum WBNetWorkCtrlType
    {
        None = 0,
        BFNetworkCtrl = 1
    }
}
