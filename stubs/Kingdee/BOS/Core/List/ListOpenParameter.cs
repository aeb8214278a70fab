// Stand-in for the platform's Kingdee.BOS.Core.List.ListOpenParameter: how a list form is opened (form, layout, metadata, context) and the custom parameters kept with it.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.List
{
    public class ListOpenParameter
    {
        private readonly Dictionary<string, object> _customParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ListOpenParameter(string formId, string layoutId)
        {
            this.FormId = formId;
            this.LayoutId = layoutId;
        }

        public string FormId { get; private set; }

        public string LayoutId { get; private set; }

        public Context Context { get; set; }

        public FormMetadata FormMetaData { get; set; }

        public FormMetadata ListFormMetaData { get; set; }

        public void SetCustomParameter(string key, object value)
        {
            _customParameters[key] = value;
        }

        // Null when the parameter is not set.
        public object GetCustomParameter(string key)
        {
            object value;
            return _customParameters.TryGetValue(key, out value) ? value : null;
        }
    }
}
