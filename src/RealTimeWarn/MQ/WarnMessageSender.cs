/*
 * Enqueues messages on the queue given at construction, then pokes the shared MQProcessor.
 */
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class WarnMessageSender : IWarnMessageSender
    {
        private IMessageQueue _queue;

        public WarnMessageSender(IMessageQueue queue)
        {
            _queue = queue;
        }

        public void Send(MessageItem messageItem)
        {
            _queue.Enqueue(messageItem);
            // Processing does not happen here. The item waits until a started MQProcessor's
            // polling loop dequeues it.
            IMQProcessor mqProcessor = new MQProcessorProvider().GetMQProcessor();
            mqProcessor.Notify();
        }
    }
}
