// Stand-in for the platform's Kingdee.BOS.Serialization.DynamicObjectDcxmlBinder: binds the XML of a form's data to the form's data entity type.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Serialization
{
    public class DynamicObjectDcxmlBinder : DcxmlBinder
    {
        public DynamicObjectDcxmlBinder(BusinessInfo businessInfo)
        {
            this.BusinessInfo = businessInfo;
        }

        public BusinessInfo BusinessInfo { get; private set; }

        // The root element is the form's data, whatever its name.
        public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            result = this.BusinessInfo == null ? null : this.BusinessInfo.GetDynamicObjectType();
            return result != null;
        }
    }
}
