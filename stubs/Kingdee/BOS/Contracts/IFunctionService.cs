// Stand-in for the platform's Kingdee.BOS.Contracts.IFunctionService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;

    public interface IFunctionService
    {
        FunctionManage GetFunctionLib(Context ctx);
    }
}
