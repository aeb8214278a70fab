// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Function.IFunctionLoader: finds the function an expression names.
namespace Kingdee.BOS.Core.DynamicForm.Function
{
    public interface IFunctionLoader
    {
        // Null when no function has that name.
        AbstractFunction CreateFunction(string name);
    }
}
