// Stand-in for the workflow engine's approval assignments (Kingdee.BOS.Workflow.Contracts.IApprovalAssignmentService): the
// engine is not reachable here, so cancelling an assignment is refused with that reason.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Objects.Workflow;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Workflow.Contracts;

    public class ApprovalAssignmentService : IApprovalAssignmentService
    {
        public IOperationResult CancelAssign(Context ctx, WfCancelAssignInfo[] cancelAssignInfos, OperateOption option)
        {
            return ProcInstService.Unreachable();
        }
    }
}
