// Stand-in for the platform's Kingdee.BOS.Contracts.IBusinessFlowDataService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IBusinessFlowDataService
    {
    }
}
