// Stand-in for the platform's Kingdee.BOS.Contracts.YunzhijiaAccess.IYZJUnifiedProcessService, a service contract of this library.
namespace Kingdee.BOS.Contracts.YunzhijiaAccess
{
    public interface IYZJUnifiedProcessService
    {
    }
}
