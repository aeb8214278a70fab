/*
 * Provides the single in-memory warning queue through a static field shared by every provider
 * instance. Both overloads return that same queue and create it on first use.
 */
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class WarnMessageQueueProvider
    {
        private static IMessageQueue _warnMessageQueue = null;

        public IMessageQueue GetQueue()
        {
            if (_warnMessageQueue == null)
            {
                _warnMessageQueue = new MemoryWarnMessageQueue();
            }

            return _warnMessageQueue;
        }

        /// <summary>
        /// The context is not read, so this overload behaves exactly like GetQueue().
        /// </summary>
        public IMessageQueue GetQueue(Context ctx)
        {
            if (_warnMessageQueue == null)
            {
                _warnMessageQueue = new MemoryWarnMessageQueue();
            }

            return _warnMessageQueue;
        }
    }
}
