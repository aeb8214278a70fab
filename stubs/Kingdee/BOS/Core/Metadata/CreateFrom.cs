// Stand-in for the platform's Kingdee.BOS.Core.Metadata.CreateFrom: how a bill view was opened.
namespace Kingdee.BOS.Core.Metadata
{
    public enum CreateFrom
    {
        Default = 0
    }
}
