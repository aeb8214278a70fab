/*
 * Returns a new WarnMessageReceiver for every message type. The type argument is not read.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class MessageReceiverFactory
    {
        public IWarnMessageReciver Create (int messgeType)
        {
            return new WarnMessageReceiver();
        }
    }
}
