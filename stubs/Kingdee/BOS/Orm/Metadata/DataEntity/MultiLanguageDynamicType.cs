// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.MultiLanguageDynamicType: the type of the rows of an entity's language table (<table>_L).
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class MultiLanguageDynamicType : DynamicObjectType
    {
        public MultiLanguageDynamicType(string tableName, string pkName, IEnumerable<string> fieldNames)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            this.FPKId = RegisterSimpleProperty("FPKId", typeof(object), null, false, new SimplePropertyAttribute(true) { Alias = "FPKID" });
            this.FId = RegisterSimpleProperty(pkName, typeof(object), null, false, new SimplePropertyAttribute { Alias = pkName });
            this.FLocaleId = RegisterSimpleProperty("FLocaleId", typeof(int), null, false, new SimplePropertyAttribute { Alias = "FLOCALEID" });
            foreach (string fieldName in fieldNames)
            {
                RegisterSimpleProperty(fieldName, typeof(string), null, false, new SimplePropertyAttribute { Alias = fieldName });
            }
        }

        public DynamicProperty FPKId { get; private set; }

        public DynamicProperty FId { get; private set; }

        public DynamicProperty FLocaleId { get; private set; }
    }
}
