// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaTeamInfo: the client and gateway keys of the mobile chat platform's team.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YunZhiJiaTeamInfo
    {
        public string ClientAppKey { get; set; }

        public string ClientAppSecret { get; set; }

        public string ClientId { get; set; }

        public string GateWayAppId { get; set; }

        public string GateWayAppSecret { get; set; }
    }
}
