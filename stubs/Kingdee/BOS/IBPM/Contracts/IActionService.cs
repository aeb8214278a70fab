// Stand-in for the platform's Kingdee.BOS.IBPM.Contracts.IActionService, a contract that no class of this library implements.
namespace Kingdee.BOS.IBPM.Contracts
{
    using Kingdee.BOS.Core.Objects.IBPM;

    public interface IActionService
    {
        void ExecuteAction(Context ctx, ActionOperationData data);
    }
}
