// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BillTypeField: the bill type field.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

using System.Linq;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BillTypeField : BaseDataField
    {
        public List<DynamicObject> BillTypeInfo { get; set; } = new List<DynamicObject>();

        // A bill type can be chosen when it is audited and not forbidden (as far as the object carries those states).
        public bool BillTypeIsNormal(DynamicObject billType)
        {
            if (billType == null)
            {
                return false;
            }
            DynamicPropertyCollection properties = billType.DynamicObjectType.Properties;
            if (properties.Contains("ForbidStatus") && Convert.ToString(billType["ForbidStatus"]) == "B")
            {
                return false;
            }
            return !properties.Contains("DocumentStatus") || Convert.ToString(billType["DocumentStatus"]) == "C";
        }

        // The bill type marked default, else the first.
        public DynamicObject GetDefaultBillTypeInfo()
        {
            return this.BillTypeInfo.FirstOrDefault(p => p.DynamicObjectType.Properties.Contains("IsDefault") && Convert.ToBoolean(p["IsDefault"])) ?? this.BillTypeInfo.FirstOrDefault();
        }
    }
}
