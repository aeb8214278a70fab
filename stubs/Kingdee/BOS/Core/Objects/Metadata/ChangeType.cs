// Stand-in for the platform's Kingdee.BOS.Core.Objects.Metadata.ChangeType: what kind of thing a metadata change is on.
namespace Kingdee.BOS.Core.Objects.Metadata
{
    public enum ChangeType
    {
        Element = 0,
        ControlAppearance = 1,
        Other = 2,
        VSDifference = 3
    }
}
