// Stand-in for the platform's Kingdee.BOS.Core.DistributedMessage.IDistributedMessageHandlerProvider: finds the handler of a cluster message by name.
namespace Kingdee.BOS.Core.DistributedMessage
{
    public interface IDistributedMessageHandlerProvider
    {
        IDistributedMessageHandler GetHandler(string name);
    }
}
