// Stand-in for the platform's Kingdee.BOS.Core.List.GroupNodeInfo: a node of a list's group tree (id, number, parent and full parent path).
namespace Kingdee.BOS.Core.List
{
    public class GroupNodeInfo
    {
        public GroupNodeInfo(object id, string number, object parentId, string fullParentId)
        {
            this.Id = id;
            this.Number = number;
            this.ParentId = parentId;
            this.FullParentId = fullParentId;
        }

        public object Id { get; private set; }

        public string Number { get; private set; }

        public object ParentId { get; private set; }

        public string FullParentId { get; private set; }
    }
}
