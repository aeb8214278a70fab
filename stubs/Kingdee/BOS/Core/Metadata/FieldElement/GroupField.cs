// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.GroupField: a base-data group field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class GroupField : BaseDataField
    {
        // The character that parts the levels of a group's full path name.
        public string FullPathNameSplit { get; set; }

        public enum GroupFieldSortType
        {
            Id = 0,
            Number = 1,
            Name = 2,
            OrderDefine = 3
        }

        public enum GroupFieldDisplayType
        {
            Name = 0,
            Number = 1,
            IDAndName = 2
        }

        public bool FullPathEnable { get; set; }

        public bool IsFilterGroupId { get; set; }

        public int SortType { get; set; }

        public int DisplayType { get; set; }

        public string GroupFormId { get; set; }
    }
}
