// Stand-in for the platform's Kingdee.BOS.Contracts.K3BD.IBigDataCollectService, a service contract of this library.
namespace Kingdee.BOS.Contracts.K3BD
{
    public interface IBigDataCollectService
    {
    }
}
