/*
 * Creates a new MemoryWarnMessageQueue on each call, unlike WarnMessageQueueProvider, which hands
 * out one shared queue.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 实时预警消息队列工厂
    /// </summary>
    public class WarnMessageQueueFactory
    {
        public IMessageQueue Create()
        {
            return new MemoryWarnMessageQueue();
        }
    }
}
