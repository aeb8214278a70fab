// Stand-in for the platform's Kingdee.BOS.Contracts.InitImplementation.IInitGuideService, a service contract of this library.
namespace Kingdee.BOS.Contracts.InitImplementation
{
    public interface IInitGuideService
    {
    }
}
