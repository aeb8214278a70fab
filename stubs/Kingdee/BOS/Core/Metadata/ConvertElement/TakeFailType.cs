// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.TakeFailType: why a conversion could not take over source data.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum TakeFailType
    {
        AssignmentFail = 0,
        BillCountNoMatch = 1
    }
}
