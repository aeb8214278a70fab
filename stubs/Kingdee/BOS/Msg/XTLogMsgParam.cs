// Stand-in for the platform's Kingdee.BOS.Msg.XTLogMsgParam: the filter of a query of the chat platform message log.
namespace Kingdee.BOS.Msg
{
    public class XTLogMsgParam
    {
        public XTMsgType msgType { get; set; }

        public string TodoMsgIds { get; set; }

        public string IsSuccess { get; set; }
    }
}
