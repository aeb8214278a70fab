/*
 * Builds a WarnMessageSender on the shared queue from WarnMessageQueueProvider. The context
 * argument is not used.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class MessageSenderFactory
    {
        public IWarnMessageSender Create(Kingdee.BOS.Context ctx)
        {
            IMessageQueue queue = new WarnMessageQueueProvider().GetQueue();
            return new WarnMessageSender(queue);
        }
    }
}
