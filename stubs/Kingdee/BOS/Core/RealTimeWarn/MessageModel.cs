// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.MessageModel: how a real-time alert is delivered.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public enum MessageModel
    {
        Message = 0
    }
}
