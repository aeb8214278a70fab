// Stand-in for the platform's Kingdee.BOS.Msg.XTSendResult: the answer of the mobile chat platform to a send.
namespace Kingdee.BOS.Msg
{
    public class XTSendResult
    {
        public string BodyInfo { get; set; }

        public string Data { get; set; }

        public string MsgId { get; set; }

        public bool IsSuccess { get; set; }

        public string Msg { get; set; }
    }
}
