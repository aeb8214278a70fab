// Stand-in for the platform's Kingdee.BOS.Serialization.DcxmlBinder: maps XML element names to data entity types and back for the DCXML serializer.
using System.Collections.Generic;
using System.Globalization;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Serialization
{
    public class DcxmlBinder
    {

        // Write only the properties stored in the database.
        public bool OnlyDbProperty { get; set; } = true;

        // The culture texts are read and written in.
        public System.Globalization.CultureInfo Culture { get; set; }

        // The base knows no names; subclasses register theirs.
        public virtual bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            result = null;
            return false;
        }

        public virtual IDataEntityType GetDataEntityType(object dataEntity)
        {
            return dataEntity == null ? null : OrmUtils.GetDataEntityType(dataEntity);
        }

        public virtual string BindToName(IDataEntityType dt)
        {
            return dt.Name;
        }
    }
}
