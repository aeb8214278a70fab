/*
 * A base sender whose Send only enqueues onto the MessageQueue property. A subclass must set that
 * property before Send is called.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class AbstractWarnMessageSender : IWarnMessageSender
    {
        protected virtual IMessageQueue MessageQueue
        {
            get;
            set;
        }

        public virtual void Send(MessageItem messageItem)
        {
            MessageQueue.Enqueue(messageItem);
        }
    }
}
