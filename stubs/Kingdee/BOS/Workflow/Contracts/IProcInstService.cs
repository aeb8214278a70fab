// Stand-in for the platform's Kingdee.BOS.Workflow.Contracts.IProcInstService, a contract that no class of this library implements.
namespace Kingdee.BOS.Workflow.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Orm;

    public interface IProcInstService
    {
        IOperationResult AbortProcInst(Context ctx, string[] procInstIds, OperateOption option);

        IOperationResult AbortProcInstWithOutUnAudit(Context ctx, string[] procInstIds, OperateOption option);
    }
}
