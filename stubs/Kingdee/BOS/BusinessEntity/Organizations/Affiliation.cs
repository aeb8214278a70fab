// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.Affiliation: an organisation affiliation (ORG_Affiliation) and its parent-child rows.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class Affiliation
    {
        public Affiliation(DynamicObject obj)
        {
            DataEntity = obj;
            AffiliationEntrys = new List<AffiliationEntry>();
            DynamicObjectCollection rows = obj.Contains("AffiliationEntrys") ? obj["AffiliationEntrys"] as DynamicObjectCollection : null;
            if (rows != null)
            {
                foreach (DynamicObject row in rows)
                {
                    AffiliationEntrys.Add(new AffiliationEntry(row));
                }
            }
        }

        public DynamicObject DataEntity { get; private set; }

        public List<AffiliationEntry> AffiliationEntrys { get; private set; }

        public static explicit operator Affiliation(DynamicObject obj)
        {
            return obj == null ? null : new Affiliation(obj);
        }
    }

    public class AffiliationEntry
    {
        public AffiliationEntry(DynamicObject obj)
        {
            OrgId = ObjectUtils.Object2Int64(obj.Contains("OrgId_Id") ? obj["OrgId_Id"] : null);
            ParentOrgId = ObjectUtils.Object2Int64(obj.Contains("ParentOrgId_Id") ? obj["ParentOrgId_Id"] : null);
            DynamicObject org = obj.Contains("OrgId") ? obj["OrgId"] as DynamicObject : null;
            DynamicObject parent = obj.Contains("ParentOrgId") ? obj["ParentOrgId"] as DynamicObject : null;
            Org = org == null ? null : new Organization(org);
            ParentOrg = parent == null ? null : new Organization(parent);
        }

        public long OrgId { get; set; }

        public long ParentOrgId { get; set; }

        public Organization Org { get; set; }

        public Organization ParentOrg { get; set; }
    }
}
