// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.XunTongUserResult: the outcome of syncing users with the mobile platform.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class XunTongUserResult
    {
        public bool success { get; set; }

        public string ErrorMsg { get; set; }
    }
}
