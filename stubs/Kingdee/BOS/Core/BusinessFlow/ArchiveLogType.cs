// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ArchiveLogType: the data type of a row of the archive log: which target row went into which archive file.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class ArchiveLogType : DynamicObjectType
    {
        public ArchiveLogType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            this.RegisterSimpleProperty("FID", typeof(long), null, false, new SimplePropertyAttribute(true) { Alias = "FID" });
            this.FileIdProperty = this.RegisterSimpleProperty("FFileId", typeof(long), null, false, new SimplePropertyAttribute { Alias = "FFileId" });
            this.TTableIdProperty = this.RegisterSimpleProperty("FTTableId", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FTTableId" });
            this.TIdProperty = this.RegisterSimpleProperty("FTId", typeof(long), null, false, new SimplePropertyAttribute { Alias = "FTId" });
            this.BackUpTimeProperty = this.RegisterSimpleProperty("FBackUpTime", typeof(DateTime), null, false, new SimplePropertyAttribute { Alias = "FBackUpTime" });
        }

        public DynamicProperty FileIdProperty { get; private set; }

        public DynamicProperty TTableIdProperty { get; private set; }

        public DynamicProperty TIdProperty { get; private set; }

        public DynamicProperty BackUpTimeProperty { get; private set; }
    }
}
