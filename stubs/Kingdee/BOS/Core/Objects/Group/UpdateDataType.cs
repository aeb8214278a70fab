// Stand-in for the platform's Kingdee.BOS.Core.Objects.Group.UpdateDataType: whether a group path update covers the group itself or its children.
namespace Kingdee.BOS.Core.Objects.Group
{
    public enum UpdateDataType
    {
        UPDATESELF,
        UPDATECHILD
    }
}
