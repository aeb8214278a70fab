// Stand-in for the platform's Kingdee.BOS.Contracts.DistributedMessage.ICachedDistributedMessageService, a service contract of this library.
namespace Kingdee.BOS.Contracts.DistributedMessage
{
    public interface ICachedDistributedMessageService
    {
    }
}
