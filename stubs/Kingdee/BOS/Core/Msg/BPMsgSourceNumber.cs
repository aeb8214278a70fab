// Stand-in for the platform's Kingdee.BOS.Core.Msg.BPMsgSourceNumber: where a base platform message comes from.
namespace Kingdee.BOS.Core.Msg
{
    public enum BPMsgSourceNumber
    {
        BSBDTask
    }
}
