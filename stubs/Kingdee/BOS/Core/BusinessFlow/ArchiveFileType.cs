// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ArchiveFileType: the data type of a business-flow archive file (its zipped content).
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class ArchiveFileType : DynamicObjectType
    {
        public ArchiveFileType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            this.FileIdProperty = this.RegisterSimpleProperty("FFileId", typeof(long), null, false, new SimplePropertyAttribute(true) { Alias = "FFileId" });
            this.FileContextProperty = this.RegisterSimpleProperty("FFileContext", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FFileContext" });
            this.ZipTypeProperty = this.RegisterSimpleProperty("FZipType", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FZipType" });
            this.CreateTimeProperty = this.RegisterSimpleProperty("FCreateTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FCreateTime" });
        }

        public DynamicProperty FileIdProperty { get; private set; }

        public DynamicProperty FileContextProperty { get; private set; }

        public DynamicProperty ZipTypeProperty { get; private set; }

        public DynamicProperty CreateTimeProperty { get; private set; }
    }
}
