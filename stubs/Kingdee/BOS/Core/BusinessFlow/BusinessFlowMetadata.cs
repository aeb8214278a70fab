// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.BusinessFlowMetadata: a stored business flow: its number, form, states and chart.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class BusinessFlowMetadata : AbstractBusinessMetadata
    {
        public string Number { get; set; }

        public string ObjectTypeId { get; set; }

        public int EnableStatus { get; set; }

        public int Status { get; set; }

        public string DesignerXml { get; set; }

        public FlowElement Flow { get; set; }
    }
}
