// Stand-in for the platform's Kingdee.BOS.Contracts.IDeleteService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.Metadata.DataEntity;

    public interface IDeleteService
    {
        void Delete(Kingdee.BOS.Context ctx, object[] Ids, DynamicObjectType dynamicObjectType);
        IOperationResult Delete(Context ctx, BusinessInfo info, object[] Ids, OperateOption option = null, string operationNumber = "");
        IOperationResult Delete(Context ctx, string formid, object[] Ids, OperateOption option, string operationNumber = "");
    }
}
