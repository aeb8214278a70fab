// Stand-in for the platform's Kingdee.BOS.Core.Bill.BillOpenParameter: how a bill form is opened (form, layout, context) and the custom parameters kept with it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Bill
{
    public class BillOpenParameter
    {
        private readonly Dictionary<string, object> _customParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public BillOpenParameter(string formId, string layoutId)
        {
            this.FormId = formId;
            this.LayoutId = layoutId;
        }

        public string FormId { get; private set; }

        public string LayoutId { get; private set; }

        public Context Context { get; set; }

        public string PageId { get; set; }

        public Metadata.OperationStatus Status { get; set; }

        public Metadata.CreateFrom CreateFrom { get; set; }

        public string DefaultBillTypeId { get; set; }

        public Metadata.FormMetadata FormMetaData { get; set; }

        // The form service the view runs under.
        public string ServiceName { get; set; }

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
