// Stand-in for the platform's Kingdee.BOS.Contracts.Computing.ITaxSyncService, a service contract of this library.
namespace Kingdee.BOS.Contracts.Computing
{
    public interface ITaxSyncService
    {
    }
}
