// Stand-in for the platform's Kingdee.BOS.Contracts.IMergeService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface IMergeService
    {
    }
}
