// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.OperationType: how a metadata change is applied.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public enum OperationType
    {
        Default = 0,
        Replace = 1
    }
}
