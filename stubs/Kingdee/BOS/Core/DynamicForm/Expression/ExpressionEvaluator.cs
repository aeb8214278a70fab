// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Expression.ExpressionEvaluator: evaluates a default-value expression on a form model: a call NAME(p1,p2) of a loaded function, else the text itself.
using System.Linq;
using Kingdee.BOS.Core.DynamicForm.Function;

namespace Kingdee.BOS.Core.DynamicForm.Expression
{
    public class ExpressionEvaluator
    {
        public ExpressionEvaluator(IDynamicFormModel model, IFunctionLoader functionLoader)
        {
            this.Model = model;
            this.FunctionLoader = functionLoader;
        }

        public IDynamicFormModel Model { get; private set; }

        public IFunctionLoader FunctionLoader { get; private set; }

        public object Evaluate(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return expression;
            }
            string text = expression.Trim();
            int open = text.IndexOf('(');
            if (open > 0 && text.EndsWith(")") && this.FunctionLoader != null)
            {
                AbstractFunction function = this.FunctionLoader.CreateFunction(text.Substring(0, open));
                if (function != null)
                {
                    string inner = text.Substring(open + 1, text.Length - open - 2);
                    function.Parameters = inner.Trim().Length == 0 ? new string[0] : inner.Split(',').Select(p => p.Trim().Trim('\'', '"')).ToArray();
                    function.ParamValueProvider = this;
                    return function.Eval();
                }
            }
            return expression;
        }
    }
}
