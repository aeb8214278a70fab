using Kingdee.BOS.App.Core.RealTimeWarn.MQ;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    /// <summary>
    /// The kinds of real-time alert queue items, as the int that MessageItem.ItemType holds.
    /// </summary>
    public static class WarnMQMessageItemType
    {
        /// <summary>
        /// An item queued by this server after a business operation.
        /// </summary>
        public const int Local = (int)MessageItemType.Normal;
    }
}
