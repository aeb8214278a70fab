/*
 * Hands out one MQProcessor shared by the whole process through a static field. Whichever overload
 * runs first creates it on the shared queue from WarnMessageQueueProvider. After that, every call
 * returns the same processor, whatever context is passed.
 */
using Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public class MQProcessorProvider
    {
        private static IMQProcessor _mqProcessor = null;

        public IMQProcessor GetMQProcessor()
        {
            // The null check and assignment are not locked, so concurrent first calls may each
            // build a processor, and the last one assigned is kept.
            if (_mqProcessor == null)
            {
                IMessageQueue warnMessageQueue = new WarnMessageQueueProvider().GetQueue();
                _mqProcessor = new MQProcessor(warnMessageQueue);
            }

            return _mqProcessor;
        }

        public IMQProcessor GetMQProcessor(Context ctx)
        {
            if (_mqProcessor == null)
            {
                IMessageQueue warnMessageQueue = new WarnMessageQueueProvider().GetQueue(ctx);
                _mqProcessor = new MQProcessor(warnMessageQueue);
            }

            return _mqProcessor;
        }
    }
}
