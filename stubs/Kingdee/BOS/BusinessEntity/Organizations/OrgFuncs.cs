// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.OrgFuncs: an organisation function read from its data object (ORG_OrgFuncs).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class OrgFuncs
    {
        public OrgFuncs(DynamicObject obj)
        {
            DataEntity = obj;
            Number = ObjectUtils.GetString(obj.Contains("Number") ? obj["Number"] : null);
            object name = obj.Contains("Name") ? obj["Name"] : null;
            Name = name == null ? null : name.ToString();
        }

        public DynamicObject DataEntity { get; private set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public static explicit operator OrgFuncs(DynamicObject obj)
        {
            return obj == null ? null : new OrgFuncs(obj);
        }
    }
}
