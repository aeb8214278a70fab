// Stand-in for the platform's Kingdee.BOS.Core.Metadata.GroupElement.GroupColumn: a field an entry's rows are grouped by.
namespace Kingdee.BOS.Core.Metadata.GroupElement
{
    public class GroupColumn
    {
        public string FieldKey { get; set; }
    }
}
