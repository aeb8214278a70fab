// Stand-in for the platform's Kingdee.BOS.Msg.XTReceiverInfo: one receiver of a message to the mobile chat platform.
namespace Kingdee.BOS.Msg
{
    public class XTReceiverInfo
    {
        public long UserId { get; set; }

        public string OpenId { get; set; }
    }
}
