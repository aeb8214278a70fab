// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.SheetSnapshotType: the data type of a bill's link snapshot (table t_BF_InstanceSnap, its rows in t_BF_Snap_Row).
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class SheetSnapshotType : DynamicObjectType
    {
        public SheetSnapshotType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            this.CIdProperty = this.RegisterSimpleProperty("FCID", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FCID" });
            this.XmlBodyProperty = this.RegisterSimpleProperty("FXMLBody", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FXMLBody" });
            this.CreateTimeProperty = this.RegisterSimpleProperty("FCreateTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FCreateTime" });
            this.ModifyTimeProperty = this.RegisterSimpleProperty("FModifyTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FModifyTime" });
            this.FVersionProperty = this.RegisterSimpleProperty("FFVersion", typeof(string), "0", false, new SimplePropertyAttribute { Alias = "FFVersion" });
            this.RowsProperty = this.RegisterCollectionProperty("Rows", new SheetSnapRowType());
        }

        public DynamicProperty CIdProperty { get; private set; }

        public DynamicProperty XmlBodyProperty { get; private set; }

        public DynamicProperty CreateTimeProperty { get; private set; }

        public DynamicProperty ModifyTimeProperty { get; private set; }

        public DynamicProperty FVersionProperty { get; private set; }

        public DynamicProperty RowsProperty { get; private set; }
    }
}
