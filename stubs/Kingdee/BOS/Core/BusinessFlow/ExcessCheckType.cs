// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ExcessCheckType: how a write-back rule treats an amount beyond the source row's limit.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public enum ExcessCheckType
    {
        NotAllowExceed = 0,
        AllowExceed = 1,
        Choose = 2,
        OverOneTimeCheck = 3
    }
}
