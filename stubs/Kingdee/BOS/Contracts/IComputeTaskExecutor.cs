// Stand-in for the platform's Kingdee.BOS.Contracts.IComputeTaskExecutor: a class that runs background tasks of its kind.
namespace Kingdee.BOS.Contracts
{
    public interface IComputeTaskExecutor
    {
        void Execute(Kingdee.BOS.Computing.ComputeContext ctx);
    }
}
