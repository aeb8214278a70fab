// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Function.AbstractFunction: a function an expression may call, with its literal parameters and the evaluator that called it.
namespace Kingdee.BOS.Core.DynamicForm.Function
{
    public abstract class AbstractFunction
    {
        public object ParamValueProvider { get; set; }

        public string[] Parameters { get; set; } = new string[0];

        public abstract object Eval();
    }
}
