// Stand-in for the platform's Kingdee.BOS.Contracts.ApplicationInitialization.IApplicationInitializationService, a service contract of this library.
namespace Kingdee.BOS.Contracts.ApplicationInitialization
{
    public interface IApplicationInitializationService
    {
    }
}
