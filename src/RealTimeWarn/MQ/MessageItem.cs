/*
 * The base type for queued messages. It carries the Context the receiver runs under, and the
 * ItemType that MQProcessor passes to MessageReceiverFactory.
 */
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 消息项抽象基类
    /// </summary>
    public abstract class MessageItem
    {
        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; set; }

        public int ItemType
        {
            get;
            set;
        }
    }
}
