// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillType.BillTypeFieldControl: how a bill type controls one field (must input, container, view), read from its row.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillType
{
    public class BillTypeFieldControl
    {
        public BillTypeFieldControl()
        {
        }

        // The row's properties carry the members' names.
        public BillTypeFieldControl(DynamicObject row)
        {
            this.FieldKey = Value(row, "FieldKey") as string;
            this.MustInput = Convert.ToBoolean(Value(row, "MustInput") ?? false);
            this.Container = Value(row, "Container") as string;
            this.ViewName = Value(row, "ViewName") as string;
        }

        public string FieldKey { get; set; }

        public bool MustInput { get; set; }

        public string Container { get; set; }

        public string ViewName { get; set; }

        private static object Value(DynamicObject row, string name)
        {
            return row != null && row.DynamicObjectType.Properties.Contains(name) ? row[name] : null;
        }
    }
}
