// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.GroupTreeQueryParameter: which form's group tree the permission service is asked for.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Permission.Objects
{
    public class GroupTreeQueryParameter
    {
        public GroupTreeQueryParameter(BusinessInfo businessInfo, GroupField groupField)
        {
            this.BusinessInfo = businessInfo;
            this.GroupField = groupField;
        }

        public BusinessInfo BusinessInfo { get; private set; }

        public GroupField GroupField { get; private set; }

        public string Tag { get; set; }

        public bool IsLookUp { get; set; }

        public string ParentFormId { get; set; }

        public bool IsFilterGroupID { get; set; }
    }
}
