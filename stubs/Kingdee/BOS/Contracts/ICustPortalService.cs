// Stand-in for the platform's Kingdee.BOS.Contracts.ICustPortalService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface ICustPortalService
    {
    }
}
