// Stand-in for the platform's Kingdee.BOS.Contracts.ICustomLayoutService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface ICustomLayoutService
    {
    }
}
