// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.SupplierContactResult: the mobile chat platform's reply listing the contacts of a supplier.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class SupplierContactResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public object data { get; set; }
    }
}
