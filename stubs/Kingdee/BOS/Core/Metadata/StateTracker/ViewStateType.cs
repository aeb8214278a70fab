// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StateTracker.ViewStateType: how a bill shows a tracked state (standard, mark, merged by organisation).
namespace Kingdee.BOS.Core.Metadata.StateTracker
{
    public enum ViewStateType
    {
        STAND = 0,
        MARK = 1,
        MergeOrgType = 2
    }
}
