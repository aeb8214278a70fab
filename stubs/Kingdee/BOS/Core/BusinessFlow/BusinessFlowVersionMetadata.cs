// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BusinessFlowVersionMetadata: one stored version of a business flow's chart.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class BusinessFlowVersionMetadata : AbstractBusinessMetadata
    {
        public string ProcDefId { get; set; }

        public string NVersion { get; set; }

        public int Status { get; set; }

        public bool IsDefault { get; set; }

        public string ObjectTypeId { get; set; }

        public string DesignerXml { get; set; }

        public FlowElement Flow { get; set; }
    }
}
