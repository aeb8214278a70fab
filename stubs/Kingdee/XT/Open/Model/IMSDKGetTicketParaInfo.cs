// Stand-in for the platform's Kingdee.XT.Open.Model.IMSDKGetTicketParaInfo: the parameters of an IM SDK ticket request to the mobile chat platform.
namespace Kingdee.XT.Open.Model
{
    public class IMSDKGetTicketParaInfo
    {
        public string privatevalue { get; set; }

        public string flag { get; set; }

        public string bizNo { get; set; }

        public long time { get; set; }
    }
}
