// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaMsgReceiver: one logged receiver of a message to the mobile chat platform.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YunZhiJiaMsgReceiver
    {
        public int Fid { get; set; }

        public long UserId { get; set; }

        public string OpenId { get; set; }

        public bool IsErroMsg { get; set; }
    }
}
