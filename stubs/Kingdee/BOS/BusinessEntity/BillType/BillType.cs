// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillType.BillType: a bill type, read from its data row.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillType
{
    public class BillType
    {
        public BillType(DynamicObject dataEntity)
        {
            this.DataEntity = dataEntity;
        }

        public DynamicObject DataEntity { get; private set; }

        // The field controls of the bill type, from its entry "FieldControlEntries" (empty when it has none).
        public List<BillTypeFieldControl> FieldControlEntries
        {
            get
            {
                DynamicObjectCollection rows = this.DataEntity != null && this.DataEntity.DynamicObjectType.Properties.Contains("FieldControlEntries") ? this.DataEntity["FieldControlEntries"] as DynamicObjectCollection : null;
                return rows == null ? new List<BillTypeFieldControl>() : rows.Select(r => new BillTypeFieldControl(r)).ToList();
            }
        }

        // The bill number rule the bill type uses (null when it names none).
        public DynamicObject BillCodeRuleID
        {
            get
            {
                return this.DataEntity != null && this.DataEntity.DynamicObjectType.Properties.Contains("BillCodeRuleID") ? this.DataEntity["BillCodeRuleID"] as DynamicObject : null;
            }
        }

        public static explicit operator BillType(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new BillType(dataEntity);
        }
    }
}
