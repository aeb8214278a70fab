// Stand-in for the platform's Kingdee.BOS.Contracts.ISaveService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;

    public interface ISaveService
    {
        DynamicObject[] Save(Kingdee.BOS.Context ctx, DynamicObject[] dataEntities);
        DynamicObject[] Save(Kingdee.BOS.Context ctx, DynamicObject[] dataEntities, OperateOption option);
        IOperationResult Save(Kingdee.BOS.Context ctx, BusinessInfo info, DynamicObject[] dataEntities, OperateOption option = null, string operationNumber = "");
    }
}
