// Stand-in for the platform's Kingdee.BOS.Workflow.Contracts.IAbortProcInstService, a service contract of this library.
namespace Kingdee.BOS.Workflow.Contracts
{
    public interface IAbortProcInstService
    {
    }
}
