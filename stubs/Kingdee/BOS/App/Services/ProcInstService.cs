// Stand-in for the workflow engine's process instances (Kingdee.BOS.Workflow.Contracts.IProcInstService): the engine is not
// reachable here, so every abort is refused with that reason.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Workflow.Contracts;

    public class ProcInstService : IProcInstService
    {
        public IOperationResult AbortProcInst(Context ctx, string[] procInstIds, OperateOption option)
        {
            return Unreachable();
        }

        public IOperationResult AbortProcInstWithOutUnAudit(Context ctx, string[] procInstIds, OperateOption option)
        {
            return Unreachable();
        }

        internal static IOperationResult Unreachable()
        {
            const string Message = "The workflow engine is not reachable.";
            return new OperationResult
            {
                IsSuccess = false,
                OperateResult = new OperateResultCollection { new OperateResult { SuccessStatus = false, Message = Message } }
            };
        }
    }
}
