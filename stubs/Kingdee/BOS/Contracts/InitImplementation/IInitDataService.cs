// Stand-in for the platform's Kingdee.BOS.Contracts.InitImplementation.IInitDataService, a service contract of this library.
namespace Kingdee.BOS.Contracts.InitImplementation
{
    public interface IInitDataService
    {
    }
}
