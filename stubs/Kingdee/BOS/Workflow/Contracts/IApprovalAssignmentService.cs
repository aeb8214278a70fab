// Stand-in for the platform's Kingdee.BOS.Workflow.Contracts.IApprovalAssignmentService, a contract that no class of this library implements.
namespace Kingdee.BOS.Workflow.Contracts
{
    public interface IApprovalAssignmentService
    {
        Kingdee.BOS.Core.DynamicForm.IOperationResult CancelAssign(Context ctx, Kingdee.BOS.Core.Objects.Workflow.WfCancelAssignInfo[] cancelAssignInfos, Kingdee.BOS.Orm.OperateOption option);
    }
}
