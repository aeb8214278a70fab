using Kingdee.BOS.Core.RealTimeWarn;

namespace Kingdee.BOS.App.Core.RealTimeWarn.MessageChannel
{
    /// <summary>
    /// 消息信息
    /// </summary>
    public class MessageInfo
    {
        /// <summary>
        /// 预警数据
        /// </summary>
        public RLWarnData WarnData { get; set; }

        /// <summary>
        /// 消息ID
        /// </summary>
        public string MessageId { get; set; }
    }
}
