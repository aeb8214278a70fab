// Stand-in for the platform's Kingdee.BOS.Contracts.Warn.IWarnObjectService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Warn
{
    public interface IWarnObjectService
    {
    }
}
