/*
 * Declares the callback that is handed each received message as event args.
 */
namespace Kingdee.BOS.App.Core.RealTimeWarn.MQ
{
    public interface IWarnMessageReciver
    {
        void MessageReceived(MessageReceivedEventArgs e);
    }
}
