// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseDataFieldRefPropertyCollection: the referenced properties a base-data field loads, found by key.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseDataFieldRefPropertyCollection : List<BaseDataFieldRefProperty>
    {
        public bool ExistsKey(string key)
        {
            return this.Any(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public string GetPropertyName(string key)
        {
            BaseDataFieldRefProperty property = this.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.PropertyName;
        }
    }
}
