// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.OrgField: an organisation field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class OrgField : BaseDataField
    {
        public bool IsMainOrg { get; set; }

        public bool IsMainOrgField()
        {
            return this.IsMainOrg;
        }

        public string OrgFuncs { get; set; }

        public string OrgPermissionItem { get; set; }

        public string OrgBizRel { get; set; }

        public string OrgBizRelWay { get; set; }

        public string OrgBizRelField { get; set; }

        // The organisation field the business relation of this one points to.
        public OrgField GetBizOrgField(BusinessInfo info)
        {
            return string.IsNullOrEmpty(this.OrgBizRelField) || info == null ? null : info.GetField(this.OrgBizRelField) as OrgField;
        }
    }
}
