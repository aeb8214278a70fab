// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.Organization: an organisation read from its data object (ORG_Organizations).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class Organization
    {
        public Organization(DynamicObject obj)
        {
            DataEntity = obj;
            Id = ObjectUtils.Object2Int64(Get(obj, "Id"));
            Number = ObjectUtils.GetString(Get(obj, "Number"));
            object name = Get(obj, "Name");
            Name = name == null ? null : name.ToString();
            OrgFunctions = ObjectUtils.GetString(Get(obj, "OrgFunctions"));
            DocumentStatus = ObjectUtils.GetString(Get(obj, "DocumentStatus"));
        }

        private static object Get(DynamicObject obj, string name)
        {
            return obj != null && obj.Contains(name) ? obj[name] : null;
        }

        public DynamicObject DataEntity { get; private set; }

        public long Id { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string OrgFunctions { get; set; }

        public string DocumentStatus { get; set; }

        public static explicit operator Organization(DynamicObject obj)
        {
            return obj == null ? null : new Organization(obj);
        }
    }
}
