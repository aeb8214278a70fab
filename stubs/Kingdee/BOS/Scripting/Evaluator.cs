// Stand-in for the platform's expression evaluator (the type of CalcExprParser.DefaultEvaluator): runs a formula as Python through IronPython; the context gives the values of the names it reads and takes those it assigns.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Util;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Kingdee.BOS.Scripting
{
    public class Evaluator
    {
        public object Run(Expression expression, ExpressionContext context)
        {
            string text = expression == null ? null : expression.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            bool statement = expression.IsStatement;
            CompiledCode code = PythonUtil.Compile(text.Trim(), statement ? SourceCodeKind.Statements : SourceCodeKind.Expression);
            ScriptScope scope = PythonUtil.GetScriptEngine().CreateScope();
            Dictionary<string, object> read = new Dictionary<string, object>();
            foreach (string name in CalcExprParser.GetExprVariables(text).Select(v => v.Split('.')[0]).Distinct())
            {
                object value;
                if (context != null && context.TryGetValue(name, out value))
                {
                    scope.SetVariable(name, value);
                    read[name] = value;
                }
            }
            object result = code.Execute(scope);
            if (statement && context != null)
            {
                foreach (string name in scope.GetVariableNames().Where(n => !n.StartsWith("__")).ToList())
                {
                    object value = scope.GetVariable(name);
                    object old;
                    if (!read.TryGetValue(name, out old) || !ReferenceEquals(old, value))
                    {
                        context.TrySetValue(name, value);
                    }
                }
            }
            return statement ? null : result;
        }
    }
}
