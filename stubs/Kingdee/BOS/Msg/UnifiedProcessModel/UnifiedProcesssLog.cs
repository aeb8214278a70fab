// Stand-in for the platform's Kingdee.BOS.Msg.UnifiedProcessModel.UnifiedProcesssLog: the outcome of a unified to-do call, for its log.
namespace Kingdee.BOS.Msg.UnifiedProcessModel
{
    public class UnifiedProcesssLog
    {
        public bool IsSccess { get; set; }

        public XTMsgType MsgType { get; set; }

        public string ErroInfo { get; set; }
    }
}
