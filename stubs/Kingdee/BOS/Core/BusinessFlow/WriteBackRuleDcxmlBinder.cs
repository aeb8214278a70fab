// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WriteBackRuleDcxmlBinder: binds the XML element names of write-back rule metadata to their data types.
using System.Collections.Generic;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class WriteBackRuleDcxmlBinder : DcxmlBinder
    {
        public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            switch (elementName)
            {
                case "WriteBackRuleMetadata":
                    result = OrmUtils.GetDataEntityType(typeof(WriteBackRuleMetadata));
                    return true;
                case "WriteBackRuleElement":
                    result = OrmUtils.GetDataEntityType(typeof(WriteBackRuleElement));
                    return true;
            }
            return base.TryBindToType(elementName, attributes, out result);
        }
    }
}
