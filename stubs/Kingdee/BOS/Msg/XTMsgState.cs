// Stand-in for the platform's Kingdee.BOS.Msg.XTMsgState: how many receivers of a to-do message on the mobile chat platform have or have not handled it.
namespace Kingdee.BOS.Msg
{
    public class XTMsgState
    {
        public int undelCount { get; set; }

        public int dealCount { get; set; }
    }
}
