// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.SupplierChargeResult: the mobile chat platform's reply listing the people in charge of a supplier.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class SupplierChargeResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public object data { get; set; }
    }
}
