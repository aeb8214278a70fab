// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.ReleaseReserveLinkBusinessServiceMeta: the business service of an operation that has business flow release the reservations of the linked bills.
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class ReleaseReserveLinkBusinessServiceMeta : FormBusinessService
    {
        public string Filter { get; set; }

        public bool IsStockBill { get; set; }

        public string BaseQtyField { get; set; }

        public string ReleaseType { get; set; }
    }
}
