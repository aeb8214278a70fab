// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.HisSnapshotType: the data type of an archived link snapshot (its XML, plain or zipped).
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class HisSnapshotType : DynamicObjectType
    {
        public HisSnapshotType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            this.CIdProperty = this.RegisterSimpleProperty("FCID", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FCID" });
            this.XmlBodyProperty = this.RegisterSimpleProperty("FXMLBody", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FXMLBody" });
            this.XmlZipProperty = this.RegisterSimpleProperty("FXMLZip", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FXMLZip" });
            this.ZipTypeProperty = this.RegisterSimpleProperty("FZipType", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FZipType" });
            this.FVersionProperty = this.RegisterSimpleProperty("FFVersion", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FFVersion" });
            this.CreateTimeProperty = this.RegisterSimpleProperty("FCreateTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FCreateTime" });
            this.ModifyTimeProperty = this.RegisterSimpleProperty("FModifyTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FModifyTime" });
        }

        public DynamicProperty CIdProperty { get; private set; }

        public DynamicProperty XmlBodyProperty { get; private set; }

        public DynamicProperty XmlZipProperty { get; private set; }

        public DynamicProperty ZipTypeProperty { get; private set; }

        public DynamicProperty FVersionProperty { get; private set; }

        public DynamicProperty CreateTimeProperty { get; private set; }

        public DynamicProperty ModifyTimeProperty { get; private set; }
    }
}
