// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.SheetSnapRowType: the data type of one link row of a snapshot (table t_BF_Snap_Row).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class SheetSnapRowType : DynamicObjectType
    {
        public SheetSnapRowType()
            : base("t_BF_Snap_Row", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "t_BF_Snap_Row" })
        {
            this.RowIdProperty = this.RegisterSimpleProperty("FRowId", typeof(long), 0L, false, new SimplePropertyAttribute(true) { Alias = "FRowId" });
            this.BillInfoIdProperty = this.RegisterSimpleProperty("FBillInfoId", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FBillInfoId" });
            this.SIdProperty = this.RegisterSimpleProperty("FSID", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FSID" });
            this.TIdProperty = this.RegisterSimpleProperty("FTID", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FTID" });
            this.AmountsProperty = this.RegisterSimpleProperty("FAmounts", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FAmounts" });
            this.RulesProperty = this.RegisterCollectionProperty("Rules", new SheetSnapRuleType());
        }

        public DynamicProperty RowIdProperty { get; private set; }

        public DynamicProperty BillInfoIdProperty { get; private set; }

        public DynamicProperty SIdProperty { get; private set; }

        public DynamicProperty TIdProperty { get; private set; }

        public DynamicProperty AmountsProperty { get; private set; }

        public DynamicProperty RulesProperty { get; private set; }
    }
}
