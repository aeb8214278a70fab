// Stand-in for the platform's Kingdee.BOS.Contracts.Messages.IMQMessageService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Messages
{
    public interface IMQMessageService
    {
    }
}
