// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Organizations.BaseDataControlPolicy: a base data control policy read from its data object (ORG_BaseDataControlPolicy).
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.Organizations
{
    public class BaseDataControlPolicy
    {
        public BaseDataControlPolicy(DynamicObject obj)
        {
            DataEntity = obj;
            TargetOrgEntrys = new List<BaseDataControlPolicyTargetOrgEntry>();
            DynamicObjectCollection rows = obj.Contains("TargetOrgEntrys") ? obj["TargetOrgEntrys"] as DynamicObjectCollection : null;
            if (rows != null)
            {
                foreach (DynamicObject row in rows)
                {
                    TargetOrgEntrys.Add(new BaseDataControlPolicyTargetOrgEntry(row));
                }
            }
        }

        public DynamicObject DataEntity { get; private set; }

        public List<BaseDataControlPolicyTargetOrgEntry> TargetOrgEntrys { get; private set; }

        public static explicit operator BaseDataControlPolicy(DynamicObject obj)
        {
            return obj == null ? null : new BaseDataControlPolicy(obj);
        }
    }

    public class BaseDataControlPolicyTargetOrgEntry
    {
        public BaseDataControlPolicyTargetOrgEntry(DynamicObject obj)
        {
            TargetOrgId = ObjectUtils.Object2Int64(obj.Contains("TargetOrg_Id") ? obj["TargetOrg_Id"] : null);
            PropertyEntrys = new List<BaseDataControlPolicyPropertyEntry>();
            DynamicObjectCollection rows = obj.Contains("PropertyEntrys") ? obj["PropertyEntrys"] as DynamicObjectCollection : null;
            if (rows != null)
            {
                foreach (DynamicObject row in rows)
                {
                    PropertyEntrys.Add(new BaseDataControlPolicyPropertyEntry(row));
                }
            }
        }

        public long TargetOrgId { get; set; }

        public List<BaseDataControlPolicyPropertyEntry> PropertyEntrys { get; private set; }
    }

    public class BaseDataControlPolicyPropertyEntry
    {
        public BaseDataControlPolicyPropertyEntry(DynamicObject obj)
        {
            Key = ObjectUtils.GetString(obj.Contains("Key") ? obj["Key"] : null);
            object locked = obj.Contains("Locked") ? obj["Locked"] : null;
            Locked = locked is bool ? ((bool)locked ? 1 : 0) : ObjectUtils.Object2Int(ObjectUtils.GetString(locked).Trim());
        }

        public string Key { get; set; }

        public int Locked { get; set; }
    }
}
