// Stand-in for the platform's Kingdee.BOS.Core.Metadata.GroupElement.GroupColumnInfo: how an entry's rows are grouped and summed.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.GroupElement
{
    public class GroupColumnInfo
    {
        public List<GroupColumn> GroupColumns { get; set; } = new List<GroupColumn>();

        public List<GroupColumn> GroupSubColumns { get; set; } = new List<GroupColumn>();

        public List<GroupSumColumn> GroupSumColumns { get; set; } = new List<GroupSumColumn>();

        public void AddGroupSumColumn(GroupSumColumn column)
        {
            this.GroupSumColumns.Add(column);
        }
    }
}
