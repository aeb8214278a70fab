// Stand-in for the platform's Kingdee.BOS.Contracts.ISubmitService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;

    public interface ISubmitService
    {
        IOperationResult Submit(Context ctx, BusinessInfo businessInfo, object[] Ids, string operationNumber, OperateOption option = null);
    }
}
