namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public interface IMessageQueue<T>
    {
        void Enqueue(T item);

        /// <summary>
        /// The shown contract does not define what Dequeue returns when Count is 0.
        /// </summary>
        T Dequeue();

        int Count { get; }
    }

    /// <summary>
    /// The queue of real-time alert messages.
    /// </summary>
    public interface IMessageQueue : IMessageQueue<MessageItem>
    {
    }
}
