// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BreakFlowData: a request to break business-flow links between a source and a target entity.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BreakFlowData
    {
        public string SourceFormId { get; set; }

        public string SourceEntityKey { get; set; }

        public string TargetFormId { get; set; }

        public string TargetEntityKey { get; set; }

        public BreakRowType BreadRowType { get; set; }

        public List<BreakRow> Rows { get; set; } = new List<BreakRow>();
    }
}
