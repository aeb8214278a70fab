// Stand-in for the platform's Kingdee.BOS.Core.Util.CalcExprParser: reads the variables (field keys, dotted for a property of a field) an expression uses.
using System;
using System.Collections.Generic;
using System.Text;

namespace Kingdee.BOS.Core.Util
{
    public static class CalcExprParser
    {
        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "and", "or", "not", "in", "is", "if", "else", "true", "false", "none", "null"
        };

        public static Kingdee.BOS.Scripting.Evaluator DefaultEvaluator { get; } = new Kingdee.BOS.Scripting.Evaluator();

        // Distinct, in order of first use; names called as functions, literals and keywords are left out.
        public static object GetExpressionValue(Kingdee.BOS.Core.Metadata.Util.VerifyExpressionParameter parameter)
        {
            return parameter.Evaluate();
        }

        public static object GetExpressionValue(Kingdee.BOS.Orm.DataEntity.DynamicObject dataObject, Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo, string entityKey, Context ctx, string formula)
        {
            Kingdee.BOS.Core.Metadata.Util.VerifyExpressionParameter parameter = new Kingdee.BOS.Core.Metadata.Util.VerifyExpressionParameter(ctx, businessInfo, entityKey, new Kingdee.BOS.Scripting.BOSExpression(formula, Kingdee.BOS.Scripting.ExpressionKind.Formula), null);
            parameter.ActiveRow = dataObject;
            return parameter.Evaluate();
        }

        public static string[] GetExprVariables(string expression, string errorTip)
        {
            return GetExprVariables(expression);
        }

        public static string[] GetExprVariables(string expression)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(expression))
            {
                return result.ToArray();
            }
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (c == '\'' || c == '"')
                {
                    int end = expression.IndexOf(c, i + 1);
                    i = end < 0 ? expression.Length : end + 1;
                }
                else if (char.IsDigit(c))
                {
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '.'))
                    {
                        i++;
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    StringBuilder name = new StringBuilder();
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_' || expression[i] == '.'))
                    {
                        name.Append(expression[i]);
                        i++;
                    }
                    int next = i;
                    while (next < expression.Length && char.IsWhiteSpace(expression[next]))
                    {
                        next++;
                    }
                    string text = name.ToString().TrimEnd('.');
                    bool isCall = next < expression.Length && expression[next] == '(';
                    if (!isCall && !Keywords.Contains(text) && !result.Contains(text))
                    {
                        result.Add(text);
                    }
                }
                else
                {
                    i++;
                }
            }
            return result.ToArray();
        }
    }
}
