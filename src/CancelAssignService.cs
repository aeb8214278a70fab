/*
 * Cancels approval assignments. With an operation number, a CancelAssign operation is initialized
 * and run on the ids. Otherwise the work is described by a WfCancelAssignInfo array read from the
 * option, not by the ids, and is passed to IApprovalAssignmentService.CancelAssign.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.Workflow;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Workflow.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class CancelAssignService : OperationService, ICancelAssignService
    {
        public virtual IOperationResult CancelAssign(Context ctx, BusinessInfo info, object[] ids, string operationNumber, OperateOption option = null)
        {
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(operationNumber))
            {
                CancelAssign operation = new CancelAssign(ctx);
                operation.Initialize(info, operationNumber, option);
                return operation.Excute(ids);
            }
            if (option == null)
            {
                // A new option is created so the flags below have somewhere to live.
                option = OperateOption.Create();
            }
            // Both flags are written onto the option that is passed to the service, so they travel
            // with the request.
            option.SetVariableValue("procOperationType", ProcInstOperationType.CancelAssign);
            option.SetVariableValue("procOperationTypeIsCancel", true);
            // If the option lacks this variable, null is handed to the service.
            WfCancelAssignInfo[] wfCancelAssignInfoList = option.GetVariableValue<WfCancelAssignInfo[]>("WfCancelAssignInfoList", null);
            IApprovalAssignmentService approvalAssignmentService = ServiceHelper.GetService<IApprovalAssignmentService>();
            return approvalAssignmentService.CancelAssign(ctx, wfCancelAssignInfoList, option);
        }
    }
}
