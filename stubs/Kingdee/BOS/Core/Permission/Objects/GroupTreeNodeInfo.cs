// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.GroupTreeNodeInfo: one group of a group tree.
namespace Kingdee.BOS.Core.Permission.Objects
{
    public class GroupTreeNodeInfo
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }
    }
}
