/*
 * An in-memory warning queue built on ConcurrentQueue, which allows concurrent producers and
 * consumers.
 */
using System.Collections.Concurrent;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 基于内存的WarnMessageQueue
    /// </summary>
    public class MemoryWarnMessageQueue : IMessageQueue, IMessageQueue<MessageItem>
    {
        private ConcurrentQueue<MessageItem> _queues;

        public MemoryWarnMessageQueue()
        {
            _queues = new ConcurrentQueue<MessageItem>();
        }

        public void Enqueue(MessageItem item)
        {
            _queues.Enqueue(item);
        }

        public MessageItem Dequeue()
        {
            MessageItem item = null;
            // TryDequeue is used so that an empty queue returns null instead of throwing.
            if (_queues.TryDequeue(out item))
                return item;

            return null;
        }

        public int Count
        {
            get
            {
                // Count is only a snapshot; other threads may change the queue right after it is
                // read.
                return _queues.Count;
            }
        }
    }
}
