// Stand-in for the platform's Kingdee.BOS.Contracts.IBusinessFlowService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity.BusinessFlow;

    public interface IBusinessFlowService
    {
        TableDefine LoadTableDefine(Context ctx, string formId, string entityKey);
        TableDefine LoadTableDefine(Context ctx, string formId, string entityKey, bool addForNotExist);
        TableDefine LoadTableDefine(Context ctx, string tableNumber);
    }
}
