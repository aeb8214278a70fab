namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    /// <summary>
    /// 消息事件
    /// </summary>
    public class MessageEventArgs
    {
        /// <summary>
        /// 事件源
        /// </summary>
        public object Sender
        {
            get;
            set;
        }

        /// <summary>
        /// 消息
        /// </summary>
        public MessageItem MessageItem
        {
            get;
            set;
        }

        /// <summary>
        /// 上下文
        /// </summary>
        public Kingdee.BOS.Context Context
        {
            get;
            set;
        }
    }
}
