// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.TailDiffType: when a tail difference is settled.
namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    public enum TailDiffType
    {
        HandlerInDo = 0,
        AllocDiff = 1
    }
}
