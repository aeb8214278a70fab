// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.UpdateReserveLinkBusinessServiceMeta: the business service of an operation that has business flow move reservations on to the pushed bills.
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class UpdateReserveLinkBusinessServiceMeta : FormBusinessService
    {
        public string Filter { get; set; }

        public bool IsStockBill { get; set; }

        public string BaseSupplyQtyField { get; set; }

        // The stand-in keeps its field keys directly, so there is no field map to fold into them.
        public void CollapseFieldMap()
        {
        }
    }
}
