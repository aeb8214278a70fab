// Stand-in for the platform's Kingdee.BOS.Contracts.ISetStatusService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;
    using System.Collections.Generic;

    public interface ISetStatusService
    {
        IOperationResult SetBillStatus(Context ctx, BusinessInfo businessInfo, List<KeyValuePair<object, object>> pkEntryIds, List<object> paras, string operationNumber, OperateOption option = null);
    }
}
