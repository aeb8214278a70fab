// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.SupplierResult: the mobile chat platform's reply listing the suppliers of a team.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class SupplierResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public object data { get; set; }
    }
}
