// Stand-in for the platform's Kingdee.BOS.Core.Permission.Objects.DataRuleFilterParamenter: what a data-rule filter is asked for (form, user, permission item).
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Permission.Objects
{
    public class DataRuleFilterParamenter
    {
        public DataRuleFilterParamenter(string formId)
        {
            this.FormId = formId;
        }

        public DataRuleFilterParamenter(string formId, DataRuleFilterVersion version)
            : this(formId)
        {
            this.Version = version;
        }

        // The form the filter is wanted in.
        public DataRuleFilterVersion Version { get; private set; }

        public string FormId { get; private set; }

        public BusinessInfo BusinessInfo { get; set; }

        public long UserId { get; set; }

        public string SubSystemId { get; set; }

        public string PermissionItemId { get; set; }

        // The form a look-up is made from, and the organisation it is made in.
        public string ParentFormId { get; set; }

        public bool IsLookUp { get; set; }

        public long OrgId { get; set; }

        // The organisations a list is isolated to.
        public System.Collections.Generic.List<long> bzIsolateOrgIds { get; set; } = new System.Collections.Generic.List<long>();

        public bool IsSupportSqlParam { get; set; }

        public System.Collections.Generic.Dictionary<string, object> CustomParams { get; set; }
    }
}
