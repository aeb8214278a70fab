/*
 * Declares sending of a single MessageItem, with no result returned.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public interface IWarnMessageSender
    {
        void Send(MessageItem messageItem);
    }
}
