/*
 * Create returns null for every model, so WarnMessageReceiver's null check skips the send for
 * every warn message.
 */
using Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel
{
    public class MessageChanelFactory
    {
        public IMessageChannel Create(int model)
        {

            return null;
        }
    }
}
