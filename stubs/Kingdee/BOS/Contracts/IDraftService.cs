// Stand-in for the platform's Kingdee.BOS.Contracts.IDraftService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;

    public interface IDraftService
    {
        IOperationResult Draft(Context ctx, BusinessInfo info, DynamicObject[] dataObject, OperateOption option, string operationNumber = "");
    }
}
