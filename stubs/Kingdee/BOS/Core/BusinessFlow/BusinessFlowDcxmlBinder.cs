// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BusinessFlowDcxmlBinder: binds the XML element names of business flow metadata to the data types registered with it.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class BusinessFlowDcxmlBinder : DcxmlBinder
    {
        private readonly Dictionary<string, IDataEntityType> _types = new Dictionary<string, IDataEntityType>(StringComparer.OrdinalIgnoreCase);

        // True while the metadata is written to the database (not to the designer).
        public bool IsSaveToDatabase { get; set; }

        public void AddDataEntityType(string elementName, IDataEntityType dataEntityType)
        {
            this._types[elementName] = dataEntityType;
        }

        public override bool TryBindToType(string elementName, IDictionary<string, string> attributes, out IDataEntityType result)
        {
            return this._types.TryGetValue(elementName, out result) || base.TryBindToType(elementName, attributes, out result);
        }
    }
}
