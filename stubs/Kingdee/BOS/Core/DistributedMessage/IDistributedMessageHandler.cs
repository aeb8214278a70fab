// Stand-in for the platform's Kingdee.BOS.Core.DistributedMessage.IDistributedMessageHandler: handles the cluster messages of one name.
namespace Kingdee.BOS.Core.DistributedMessage
{
    public interface IDistributedMessageHandler
    {
        string Name { get; }

        void Execute(DistributedMessageItem item);
    }
}
