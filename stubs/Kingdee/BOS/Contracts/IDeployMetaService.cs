// Stand-in for the platform's Kingdee.BOS.Contracts.IDeployMetaService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IDeployMetaService
    {
    }
}
