// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Util.ConditionParser: tells whether a condition holds for a bill row.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.DependencyRules.RowModel;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Scripting;

namespace Kingdee.BOS.Core.Metadata.Util
{
    public static class ConditionParser
    {
        // An empty condition holds.
        public static bool VerifyExpression(VerifyExpressionParameter parameter)
        {
            object value = parameter.Evaluate();
            return value == null ? parameter.Condition == null || string.IsNullOrWhiteSpace(parameter.Condition.Expression) : Convert.ToBoolean(value);
        }

        public static bool VerifyExpression(DynamicObject dataObject, BusinessInfo businessInfo, string entityKey, Context ctx, string formula, FunctionManage funcLib)
        {
            VerifyExpressionParameter parameter = new VerifyExpressionParameter(ctx, businessInfo, entityKey, new BOSExpression(formula, ExpressionKind.Formula), funcLib);
            parameter.ActiveRow = dataObject;
            return VerifyExpression(parameter);
        }

        public static bool VerifyExpression(DynamicObject dataObject, BusinessInfo businessInfo, Context ctx, string formula, FunctionManage funcLib)
        {
            return VerifyExpression(dataObject, businessInfo, null, ctx, formula, funcLib);
        }

        public static bool VerifyExpression(string formula, BusinessInfo businessInfo, string entityKey, Context ctx, DynamicObject dataObject, FunctionManage funcLib)
        {
            return VerifyExpression(dataObject, businessInfo, entityKey, ctx, formula, funcLib);
        }

        public static bool VerifyExpression(string formula, DynamicRowModel rowModel, FunctionManage funcLib)
        {
            return VerifyExpression(new VerifyExpressionParameter(rowModel, new BOSExpression(formula, ExpressionKind.Formula), funcLib));
        }

        public static BOSExpression PrepareExpression(string expression)
        {
            return new BOSExpression(expression, ExpressionKind.Formula);
        }

        // The field keys (words, dotted ones whole) an expression refers to, outside its quoted texts.
        public static List<string> GetExpFieldKeys(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new List<string>();
            }
            string text = Regex.Replace(expression, "'[^']*'|\"[^\"]*\"", " ");
            string[] words = { "and", "or", "not", "true", "false", "null", "none", "is", "in", "like" };
            return Regex.Matches(text, @"(?<![\w.])(?>[A-Za-z_][\w.]*)(?!\s*\()").Cast<Match>()
                .Select(m => m.Value).Where(w => !words.Contains(w.ToLowerInvariant())).Distinct().ToList();
        }
    }
}
