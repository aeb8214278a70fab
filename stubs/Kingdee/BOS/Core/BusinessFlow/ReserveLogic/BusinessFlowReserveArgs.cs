// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ReserveLogic.BusinessFlowReserveArgs: what a business-flow operation hands the reservation service: the service, the target form and the converted rows.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.BusinessFlow.ReserveLogic
{
    public class BusinessFlowReserveArgs
    {
        public FormBusinessService ReserveServiceMetaData { get; set; }

        public BusinessInfo TargetBusinessInfo { get; set; }

        public List<BusinessFlowConvertInfo> ConvertRows { get; set; }

        public bool IsReleaseReserveInConvert { get; set; }
    }
}
