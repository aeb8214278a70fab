// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.TargetOrgBDFilterElement: a filter on a source base-data field's properties, checked against the target organisation.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public class TargetOrgBDFilterElement
    {
        public string BaseDataFieldKey { get; set; }

        // Comma-separated keys of the base data's properties.
        public string RefPropertyKey { get; set; }

        public string Filter { get; set; }
    }
}
