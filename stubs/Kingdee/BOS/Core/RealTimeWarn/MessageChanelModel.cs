// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.MessageChanelModel: the numbers of the delivery models of a real-time alert message.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public static class MessageChanelModel
    {
        public const int Local = 0;
    }
}
