// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ReserveLogic.BusinessFlowConvertInfo: one pushed row for the reservation service: the source and target bill rows, the inventory row, the quantities and the supplying organisation.
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow.ReserveLogic
{
    public class BusinessFlowConvertInfo
    {
        public OriBillInfo SrcBillInfo { get; set; }

        public OriBillInfo TargetBillInfo { get; set; }

        public OriBillInfo InventoryInfo { get; set; } = new OriBillInfo();

        public Entity TargetEntity { get; set; }

        public DynamicObject TargetEntryRowData { get; set; }

        public decimal BaseConvertQty { get; set; }

        public decimal SecInvQty { get; set; }

        public long SupplyOrgId { get; set; }
    }
}
