/*
 * Evaluates arithmetic formulas written in parentheses inside a warning message's title and
 * content. Parse finds each outermost parenthesized group, keeps only groups whose variables all
 * resolve to numeric message variables, and substitutes their runtime values. Each group is then
 * computed through a DataTable expression column. The results replace the formula text in the main
 * string and in each language's localized string, and are also handed to the mobile message when
 * one is given. The message variable definitions come from the WarnMessage of the shared
 * ParsingContext.
 */
using Kingdee.BOS.App.Core.Warn.Builder;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
   public  class ArithmeticParser
    {
        /// <summary>
        /// 预警消息结构数据
        /// </summary>
        public WarnMessage WarnMessage
        {
            get { return this.ParsingContext.WarnMessage; }
        }
        public ParsingContext ParsingContext
        {
            get;
            set;
        }
        public ArithmeticParser(ParsingContext parsingContext)
        {
            ParsingContext = parsingContext;
        }
       /// <summary>
       /// 转化解析字符串 执行公式结果
       /// </summary>
       /// <param name="messageEntity"></param>
       /// <param name="variableValues"></param>
       /// <param name="mobileMessage"></param>
        public void Parse(MessageEntityExt messageEntity, VariableValueDictionary variableValues, WarnMobileMessage mobileMessage)
        {
            //支持公式计算
            var messageSetting = WarnMessage.MessageSetting;
            #region 转换Title
            //设置标题 （兼容标题可能为字段的场景）
            var titleFormatStr = messageEntity.Title;
            List<string> exprssionList;
            // Title and content are handled separately, so each builds its own result dictionary
            // keyed by the exact formula text it contains.
            if (TryGetExpressionList(titleFormatStr, out exprssionList))
            {
                var expValues = ExpressionEval(variableValues, exprssionList);
                var resultTitle = RepalceExpressionValues(expValues, titleFormatStr, 2052);
                foreach (var lang in ParsingContext.Languages)
                {
                    var title_L = messageEntity.Title_L[lang.LocaleId];
                    // Localized strings are changed only where they hold the same formula text as
                    // the main title; a translated formula with different text stays as it is.
                    messageEntity.Title_L[lang.LocaleId] = RepalceExpressionValues(expValues, title_L, 2052);
                }
                // Both the wrapper and the inner message entity receive the computed title so the
                // two stay consistent.
                messageEntity.MessageEntity.Title = resultTitle;
                messageEntity.Title = resultTitle;

                if (mobileMessage != null)
                {
                    AddWarnMobileMessageVariable(expValues, mobileMessage, titleFormatStr, true);
                }
            } 
            #endregion
            #region 转换content
            var contentFormatStr = messageEntity.Content;
            List<string> exprssionList2;
            if (TryGetExpressionList(contentFormatStr, out exprssionList2))
            {
                var expValues = ExpressionEval(variableValues, exprssionList2);
                var resultContent = RepalceExpressionValues(expValues, contentFormatStr, 2052);
                foreach (var lang in ParsingContext.Languages)
                {
                    var content_L = messageEntity.Content_L[lang.LocaleId];
                    messageEntity.Content_L[lang.LocaleId] = RepalceExpressionValues(expValues, content_L, 2052);
                }
                messageEntity.Content = resultContent;
                messageEntity.MessageEntity.Content = resultContent;
                if (mobileMessage != null)
                {
                    AddWarnMobileMessageVariable(expValues, mobileMessage, contentFormatStr, false);
                }
            } 
            #endregion
        }
            /// <summary>
            /// 尝试匹配获取 参数高级预警的公式
            /// </summary>
            /// <param name="strFormat"></param>
            /// <param name="expressionList"></param>
            /// <returns></returns>
            private bool TryGetExpressionList(string strFormat, out List<string> expressionList)
        {
            try
            {
                expressionList = new List<string>();
                // A string with no '(' or no ')' is rejected before scanning; any exception here
                // is logged and rethrown as a KDException carrying FormatStringError.
                if (strFormat.Length == 0 || !strFormat.Contains('(') || !strFormat.Contains(')'))
                {
                    return false;
                }
                expressionList = GetArithExpression(strFormat);  //获取所有包含在()中的完整的代数式，并按从左到右次序存储于expressionList中
                if (expressionList.Count == 0)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Info("BOSWARN", string.Format("get arith experssion from string is error.content:{0},statck:{1}", strFormat, ex.ToString()));
                throw new KDException(WarnEnums.ExecuteStatus.FormatStringError.ToString(),strFormat);
            }
        }
        /// <summary>
        /// 将匹配预警消息变量转换 进行公式计算
        /// </summary>
        /// <param name="variableValues"></param>
        /// <param name="expressionList"></param>
        /// <returns></returns>
        private Dictionary<string, string> ExpressionEval(VariableValueDictionary variableValues, List<string> expressionList)
        {
            var result = new Dictionary<string, string>();
            foreach (var exp in expressionList)  //对expressionList内的代数式，从左到右进行运算（比如从内到外嵌套的先后次序）
            {
                var currExp = exp;
                // The regex collects names shaped like {Entity.Field}; its '.' matches any
                // character, and every match is kept, duplicates included.
                var variableNames = GetVariableNamesFromExprssion(currExp, @"{\w+.\w+}");  //获取代数式内包含的变量名
                // A single unknown or non-numeric variable skips the whole formula, leaving its
                // text untouched in the message.
                if (variableNames.Count == 0 || IsValidExpressionVariables(variableNames) == false)
                    continue;
                currExp = RelpaceVariableValue(variableValues, currExp);                        //将代数式内的变量名替换为变量值
                        // A readable form of the formula, with variable names, is built from the
                        // original text and used only in the error log and exception when
                        // evaluation fails.
                        var expEval = TranslateEvalExpression(exp, variableNames);

                // 计算
                var exRes = Evaluate(currExp, expEval);  
                        // The same formula appearing twice is computed twice, but only the first
                        // result is stored.
                        if (result.ContainsKey(exp) == false)
                        {
                            result.Add(exp, exRes);
                        }
                
            }
            return result;
        }

        /// <summary>
        /// 如果变量值存在，则进行替换。
        /// </summary>
        public string RelpaceVariableValue(VariableValueDictionary variableValues, string strExpression)
        {
            var result = strExpression;
            // Replacement follows the dictionary's enumeration order, and each key found in the
            // text is replaced everywhere it occurs.
            foreach (var keyValue in variableValues)
            {
                //预警消息的公式中的变量匹配
                if (result.Contains(keyValue.Key)) 
                {
                    var replaceStr = keyValue.Value;
                    var fieldValue = string.Empty;
                    var fieldKey= WarnUtils.GetVeriableValueKeyString(keyValue.Key);
                    // When the dictionary also holds a derived key for this variable, its value is
                    // used in place of the displayed value, so the formula computes on that value
                    // instead.
                    if (variableValues.TryGetValue(fieldKey, out fieldValue)) //链接字段类型的，字段值转换为ID;
                    {
                        replaceStr = fieldValue;
                    }
                    result = result.Replace(keyValue.Key, replaceStr);
                }
            }
            return result;
        }
        /// <summary>
        /// 添加预警消息解析数据结构
        /// </summary>
        /// <param name="expValues"></param>
        /// <param name="mobileMessage"></param>
        /// <param name="formatStr"></param>
        /// <param name="isTitle"></param>
        private void AddWarnMobileMessageVariable(Dictionary<string, string> expValues, WarnMobileMessage mobileMessage, string formatStr, bool isTitle)
        {
            // formatStr is not read; every computed formula is passed on with the title or content
            // flag.
            foreach (var item in expValues)
            {
                MessageVariableValuePaser.AddWarnMobileMessageStyle(mobileMessage, item.Key, item.Value, isTitle);
            }
        }
        private string RepalceExpressionValues(Dictionary<string, string> expValues, string formatStr, int lcid=2052)
        {
            var result = formatStr;
            foreach (var item in expValues)
            {
                // Plain string replacement, so every occurrence of a formula's text is replaced by
                // its two-decimal result.
                result = result.Replace(item.Key, item.Value);
            }
            return result;
        }
        /// <summary>
        /// 转化为用于执行运算的表达式
        /// </summary>
        /// <param name="strExpression"></param>
        /// <param name="variableNames"></param>
        /// <returns></returns>
        private string TranslateEvalExpression(string strExpression, List<string> variableNames)
        {
            var result = strExpression;
            foreach (var name in variableNames)
            {
                var variable = TryGetMessageVariable(name);
                if (variable != null)
                {
                    // Only text equal to the variable's Key is swapped for its Name; a name
                    // matched with different letter case stays unchanged.
                    result = result.Replace(variable.Key, variable.Name);
                }
            }
            return result;
        }
        /// <summary>
        /// 匹配有效有效的公式变量
        /// </summary>
        /// <param name="variableNames"></param>
        /// <returns></returns>
        private bool IsValidExpressionVariables(List<string> variableNames)
        {
            foreach (var name in variableNames)
            {
                var variable = TryGetMessageVariable(name);
                // Returns false on the first variable that either matches no message variable or
                // is not numeric.
                if (variable == null || variable.IsNumericType == false)
                {
                    return false;
                }
            }
            return true;
        }
        private WarnMessageVeriable TryGetMessageVariable(string variableName)
        {
            var variableFormat = "{{{0}.{1}}}";
            // Matching builds "{EntityKey.FiledName}" and compares upper-cased, so "{t.fqty}"
            // finds "{T.FQty}".
            return WarnMessage.MessageVariablies.FirstOrDefault(o => string.Format(variableFormat, o.EntityKey, o.FiledName).ToUpperInvariant() == variableName.ToUpperInvariant());
        }
        //获取表达式公式中的变量名
        private List<string> GetVariableNamesFromExprssion(string strGoalString, string strRule)
        {
            var varNames = new List<string>();
            Match item = Regex.Match(strGoalString, strRule);
            if (item.Success)
            {
                while (item.Success)
                {
                    varNames.Add(item.Value);
                    item = item.NextMatch();
                }
            }
            return varNames;
        }
        /// <summary>
        /// 分离可计算的算式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> GetArithExpression(string str)
        {
            var result=new List<string>();
            var start = -1;
            var asize = -1;
            // Tracks nesting depth in asize and the start of the outermost open group, so only
            // outermost groups are returned; "a(b(c)d)e(f)" gives "(b(c)d)" and "(f)".
            for (var i = 0; i < str.Length; i++)
            {
                var item = str[i];
                switch (item)
                {
                    case '(':
                        if (start == -1)
                            start = i;
                        if (asize == -1)
                            asize = 0;
                        asize = asize + 1;
                        break;
                    case ')':
                        asize--;
                        break;
                }
                // A depth of zero marks the close of an outermost group; the state is reset to -1
                // so the next '(' starts a new group.
                if (asize == 0 && i != 0)
                {
                    result.Add(str.Substring(start, i - start + 1));
                    start = -1;
                    asize = -1;
                }
            }
            return result;
        }
        /// <summary>
        /// 算式运算
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private string Evaluate(string expression, string expName)
        {
            try
            {
                expression = expression.Trim();

                // An expression that is empty after trimming yields an empty result instead of
                // evaluating.
                if (expression == string.Empty)
                {
                    return string.Empty;
                }
                DataTable table = new DataTable();
                // The substituted formula becomes the expression of a decimal computed column,
                // which does the arithmetic.
                table.Columns.Add(new DataColumn("Eval", typeof(decimal), expression)); //提供运算表达式
                // One row is added so the computed column has a cell to read.
                table.Rows.Add(0);  
                decimal res = Convert.ToDecimal(table.Rows[0]["Eval"].ToString());  //提供字段值
                // Results are formatted to two decimals, so "(3+4)/2" yields "3.50".
                return res.ToString("F2");
            }
            catch (Exception error)
            {
                // Any failure, including a result that cannot be read as a decimal, is logged and
                // rethrown as a KDException with ExpressionError and "name => expression".
                Logger.Info("BOSWARN", string.Format("the expression evaluate is error.expression:{0} => {1}.stack:{2}", expression, expName, error.ToString()));
                throw new KDException(WarnEnums.ExecuteStatus.ExpressionError.ToString(), string.Format("{0} => {1}", expName, expression));
            }
        }
    }
}
