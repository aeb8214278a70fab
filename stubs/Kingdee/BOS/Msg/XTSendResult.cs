// Stand-in for the platform's Kingdee.BOS.Msg.XTSendResult: the answer of the mobile chat platform to a send.
namespace Kingdee.BOS.Msg
{
    public class XTSendResult
    {
        public bool IsSuccess { get; set; }

        public string Msg { get; set; }
    }
}
