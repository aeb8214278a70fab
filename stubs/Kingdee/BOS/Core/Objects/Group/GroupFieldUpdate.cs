// Stand-in for the platform's Kingdee.BOS.Core.Objects.Group.GroupFieldUpdate: a group table whose full paths are to be (re)written.
namespace Kingdee.BOS.Core.Objects.Group
{
    public class GroupFieldUpdate
    {
        public string ObjectTypeId { get; set; }

        public string GroupFieldKey { get; set; }

        public string TableName { get; set; }

        // The character joining the levels of a full path.
        public string SplitChar { get; set; }

        public long StartGroupId { get; set; }

        public UpdateDataType UpdateType { get; set; }
    }
}
