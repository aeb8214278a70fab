// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.FilterObjectByDataRuleParamenter: which of some bills pass a form's data rule.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Permission.Objects
{
    public class FilterObjectByDataRuleParamenter : DataRuleFilterParamenter
    {
        public FilterObjectByDataRuleParamenter(BusinessInfo businessInfo, List<string> objectIds)
            : base(businessInfo.GetForm().Id)
        {
            this.BusinessInfo = businessInfo;
            this.ObjectIds = objectIds;
        }

        // The ids of the bills to check.
        public List<string> ObjectIds { get; private set; }
    }
}
