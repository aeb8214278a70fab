// Stand-in for the platform's Kingdee.BOS.MessageCenter.Contracts.IOperationActionService, a contract that no class of this library implements.
namespace Kingdee.BOS.MessageCenter.Contracts
{
    using Kingdee.BOS.MessageCenter.Model;

    public interface IOperationActionService
    {
        void AsyncExecuteAction(Context ctx, OperationActionData data);
    }
}
