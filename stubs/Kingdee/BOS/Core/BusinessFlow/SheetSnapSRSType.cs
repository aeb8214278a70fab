// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.SheetSnapSRSType: the data type of one source row value of a snapshot rule (table t_BF_Snap_RValue).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class SheetSnapSRSType : DynamicObjectType
    {
        public SheetSnapSRSType()
            : base("t_BF_Snap_RValue", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "t_BF_Snap_RValue" })
        {
            this.SRsIdProperty = this.RegisterSimpleProperty("FSRsId", typeof(long), 0L, false, new SimplePropertyAttribute(true) { Alias = "FSRsId" });
            this.RValueProperty = this.RegisterSimpleProperty("FRValue", typeof(decimal), 0m, false, new SimplePropertyAttribute { Alias = "FRValue" });
            this.STableNameProperty = this.RegisterSimpleProperty("FSTableName", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FSTableName" });
            this.FSIdProperty = this.RegisterSimpleProperty("FSId", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FSId" });
        }

        public DynamicProperty SRsIdProperty { get; private set; }

        public DynamicProperty RValueProperty { get; private set; }

        public DynamicProperty STableNameProperty { get; private set; }

        public DynamicProperty FSIdProperty { get; private set; }
    }
}
