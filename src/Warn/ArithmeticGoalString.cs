/*
 * Fills a warning message template. It evaluates parenthesized arithmetic that uses numeric
 * message variables and replaces group keys with their values. DoIt splits the template into
 * top-level parenthesized groups. A group is evaluated when it holds at least one {entity.field}
 * variable and each such variable is a numeric message variable. Group values are substituted into
 * it, the text is computed through a DataTable expression, and the two-decimal result is written
 * back into the template. Each replacement is also recorded on the mobile message through
 * WarnHelper, and group keys left anywhere in the template are replaced at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// 目标字符串算术表达式
    /// </summary>
    public class ArithmeticGoalString
    {
        /// <summary>
        /// Returns the filled template. If formula extraction throws, the error is replaced by a
        /// KDException with the formula-failure status and the template text. An evaluation failure
        /// comes out of Evaluate.
        /// </summary>
        public string DoIt(WarnMessage warnMessage, string strGoal, Dictionary<string, string> ditGroup
            , WarnMobileMessage mobileMessage, bool isTitle)
        {
            List<string> ditFomulas;
            try
            {
                ditFomulas = this.GetArithExpresstion(strGoal);

            }
            catch (Exception ex)
            {
                throw new KDException(WarnEnums.ExecuteStatus.GoalEvalFormulaFailed.ToString(), strGoal);
            }

            // A formula with no variable, or with an unknown or non-numeric one, is left as
            // written; only the final loop below changes it.
            foreach (string formula in ditFomulas)
            {
                //计算出来的结果集
                string keepGroupResult = formula;
                //算术表达式中包括变量  && 变量是否合法
                if (this.GetVariableExprssion(formula, @"{\w+.\w+}").Count != 0 && this.CheckExpression(warnMessage, formula))
                {
                    // Group values go into the formula before it is evaluated. For example,
                    // formula ({A.B}*2) with group entry {A.B} → 5 becomes (5*2) and then 10.00.
                    foreach (var group in ditGroup)
                    {
                        if (keepGroupResult.Contains(group.Key))
                        {
                            keepGroupResult = keepGroupResult.Replace(group.Key, ditGroup[group.Key].ToString());
                            WarnHelper.AddWarnMobileMessageStyle(mobileMessage, group.Key, ditGroup[group.Key].ToString(), isTitle);
                        }
                    }

                    //变量表达式转换
                    keepGroupResult = this.Evaluate(keepGroupResult, this.TranslateExpression(warnMessage, formula));
                    // The whole formula, parentheses included, is replaced at every place it
                    // occurs. A repeated identical formula is therefore rewritten on its first
                    // pass, and later passes find nothing to replace.
                    if (strGoal.Contains(formula))
                    {
                        strGoal = strGoal.Replace(formula, keepGroupResult);
                        WarnHelper.AddWarnMobileMessageStyle(mobileMessage, formula, keepGroupResult, isTitle);
                    }

                }

            }

            // Keys outside evaluated formulas, including those inside skipped formulas, are
            // replaced here across the whole template.
            foreach (var group in ditGroup)
            {
                if (strGoal.Contains(group.Key))
                {
                    strGoal = strGoal.Replace(group.Key, ditGroup[group.Key].ToString());
                    WarnHelper.AddWarnMobileMessageStyle(mobileMessage, group.Key, ditGroup[group.Key].ToString(), isTitle);
                }
            }
            return strGoal;
        }

        /// <summary>
        /// 表达式转换
        /// 将目标字符串算术表达式中非法的子表达子进行转换
        /// </summary>
        /// <param name="warnMessage">预警消息</param>
        /// <param name="strExpression">表达式</param>
        /// <returns>转换后的表达式</returns>
        private string TranslateExpression(WarnMessage warnMessage, string strExpression)
        {
            // The result is used only in error text: each known variable key is swapped for its
            // Name, and unknown variables stay as written.
            string strResultExpe = strExpression;
            List<string> ditVariable = this.GetVariableExprssion(strExpression, @"{\w+.\w+}");
            foreach (var variable in ditVariable)
            {
                WarnMessageVeriable dit = this.GetVariable(warnMessage, variable);
                if (dit != null)
                {
                    strResultExpe = strResultExpe.Replace(dit.Key, dit.Name);
                }
            }
            return strResultExpe;
        }

        /// <summary>
        /// 验证预警消息变量是否合法
        /// </summary>
        /// <param name="warnMessage">预警消息</param>
        /// <param name="strExpression">表达式</param>
        /// <returns>True 合法，False 不合法</returns>
        private bool CheckExpression(WarnMessage warnMessage, string strExpression)
        {
            List<string> ditVariable = this.GetVariableExprssion(strExpression, @"{\w+.\w+}");
            foreach (var variable in ditVariable)
            {
                WarnMessageVeriable dit = this.GetVariable(warnMessage, variable);
                // A single unknown or non-numeric variable rejects the whole formula.
                if (dit == null || dit.IsNumericType == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 是否是中文
        /// </summary>
        /// <param name="strGoalString">目标字符串</param>
        /// <returns>True含有中文 false不含中文</returns>
        private bool HasChineseCharacter(string strGoalString)
        {
            foreach (var ch in strGoalString)
            {
                if (Encoding.GetEncoding("gb2312").GetBytes(ch.ToString()).Length == 2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取目标字符串中的变量表达式
        /// </summary>
        /// <param name="strGoalString">目标字符串</param>
        /// <param name="strRule">正则表达式</param>
        /// <returns>变量表达式列表</returns>
        private List<string> GetVariableExprssion(string strGoalString, string strRule)
        {
            List<string> ditExpression = new List<string>();
            // Matches are collected left to right, duplicates included, so a variable used twice
            // appears twice.
            Match mtch = System.Text.RegularExpressions.Regex.Match(strGoalString, strRule);
            if (mtch.Success)
            {
                while (mtch.Success)
                {
                    ditExpression.Add(mtch.Value);
                    mtch = mtch.NextMatch();
                }
            }
            return ditExpression;
        }

        /// <summary>
        /// 获取算术表达式
        /// </summary>
        /// <param name="strGoalString">目标字符串</param>
        /// <returns>算术表达式列表</returns>
        private List<string> GetArithExpresstion(string strGoalString)
        {
            List<string> ditExpression = new List<string>();
            // Without both an opening and a closing parenthesis there can be no formula, so an
            // empty list is returned.
            if (strGoalString.Length == 0 || !strGoalString.Contains('(') || !strGoalString.Contains(')'))
            {
                return ditExpression;
            }
            return this.FilterArithExpression(ditExpression, strGoalString);
        }

        /// <summary>
        /// 算术表达式过滤器
        /// </summary>
        /// <param name="ExpressionList">算术表达式列表</param>
        /// <param name="strGoalString">目标字符串</param>
        /// <returns>算术表达式列表</returns>
        private List<string> FilterArithExpression(List<string> ExpressionList, string strGoalString)
        {
            // sign is the start index of the current top-level group and levelParenthesis its
            // depth, with -1 meaning no open group. In "a(1+(2*3))b", the '(' at index 1 sets sign
            // to 1. The depth rises to 2 and falls to 0 at index 9, giving "(1+(2*3))".
            int sign = -1;
            int i = 0;
            int levelParenthesis = -1;

            for (; i < strGoalString.Length; i++)
            {
                char c = strGoalString[i];
                // ReSharper disable once SwitchStatementMissingSomeCases
                switch (c)
                {
                    case '(':
                        if (sign == -1)
                        {
                            sign = i;
                        }
                        if (levelParenthesis == -1)
                        {
                            levelParenthesis = 0;
                        }
                        levelParenthesis++;
                        break;
                    case ')':
                        levelParenthesis--;
                        break;
                }

                if (levelParenthesis == 0 && i != 0)
                {
                    // After a group is emitted, both markers reset, so the next '(' starts a new
                    // group. Text between groups is never collected.
                    ExpressionList.Add(strGoalString.Substring(sign, i - sign + 1));
                    sign = -1;
                    levelParenthesis = -1;
                }
            }

            return ExpressionList;
        }

        /// <summary>
        /// 计算
        /// </summary>
        /// <param name="expression">表达式</param>
        /// <param name="expName">表达式名称</param>
        /// <returns>计算结果</returns>
        private string Evaluate(string expression, string expName)
        {
            try
            {
                expression = expression.Trim();
                // A blank expression yields an empty string instead of an error.
                if (expression == string.Empty)
                {
                    return string.Empty;
                }
                System.Data.DataTable dt = new System.Data.DataTable();
                // The formula becomes a computed Decimal column, and adding one row makes the
                // DataTable evaluate it. For example, "(5*2)" gives 10, which is returned as
                // "10.00" using the current culture's separator.
                var col = new System.Data.DataColumn("Eval", typeof(Decimal), expression);
                dt.Columns.Add(col);
                dt.Rows.Add(0);
                Decimal result = Convert.ToDecimal(dt.Rows[0]["Eval"].ToString());
                return result.ToString("F2");
            }
            catch (Exception)
            {
                // The message pairs the readable form with the substituted expression, so it shows
                // both variable names and values.
                throw new KDException(WarnEnums.ExecuteStatus.GoalEvalDataFailed.ToString(), string.Format("{0} => {1}", expName, expression));
            }

        }

        /// <summary>
        /// 获取预警变量
        /// </summary>
        /// <param name="warnMessage">预警消息</param>
        /// <param name="varGoal">例如：{CHAE.NET}</param>
        /// <returns>预警变量</returns>
        private WarnMessageVeriable GetVariable(WarnMessage warnMessage, string varGoal)
        {
            // Both sides are upper-cased, so the match ignores case: "{so.qty}" matches EntityKey
            // "SO" with FiledName "Qty". The first match in the list wins.
            return warnMessage.MessageVariablies.FirstOrDefault(o => string.Format("{0}{1}.{2}{3}", "{", o.EntityKey.ToUpperInvariant(), o.FiledName.ToUpperInvariant(), "}") == varGoal.ToUpperInvariant());
        }
    }
}
