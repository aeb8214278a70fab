// Stand-in for the platform's Kingdee.BOS.Contracts.IBaseDataControlPolicyService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IBaseDataControlPolicyService
    {
    }
}
