/*
 * Reads a mapped source value by evaluating a user formula over the source rows. Setting Formula
 * parses it once into FormulaExpression. SoureValue then passes the rows, the field alias map, the
 * source business info and the context to the static evaluator. The evaluator binds field reads to
 * the wrapped source rows and unwraps base data results into plain values.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Scripting;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Core.DependencyRules;

namespace Kingdee.BOS.App.Core.Convertible.GetSourceFieldValue
{
    /// <summary>
    /// 公式取值方式
    /// </summary>
    public class FormulaMode : AutoMode
    {
        private string _formula;

        /// <summary>
        /// 上下文
        /// </summary>
        public Context Context { get; set; }
        
        /// <summary>
        /// 字段别名集合
        /// </summary>
        public Dictionary<string, string> DicFieldAlias { get; set; }

        /// <summary>
        /// 映射表达式
        /// </summary>
        public String Formula
        {
            get { return _formula; }
            // Parses on assignment, so a bad formula fails when set, not when evaluated.
            set
            {
                _formula = value;
                // A blank formula clears the expression, and SoureValue then returns null.
                if (string.IsNullOrWhiteSpace(_formula))
                {
                    FormulaExpression = null;
                    return;
                }
                FormulaExpression = new BOSExpression(_formula, ExpressionKind.UserFormula);
            }
        }
        
        /// <summary>
        /// 映射表达式对象
        /// </summary>
        public BOSExpression FormulaExpression { get; set; }

        /// <summary>
        /// 源单业务对象
        /// </summary>
        public BusinessInfo BusinessInfo { get; set; }

        /// <summary>
        /// 根据公式取值
        /// </summary>
        /// <returns></returns>
        public override object SoureValue()
        {
            // No rows or no expression gives null instead of evaluating.
            if (DataObjects == null || DataObjects.Count == 0) 
                return null;
            if (FormulaExpression == null)
                return null;
            return GetExpressionValue(DataObjects, DicFieldAlias, BusinessInfo, Context, FormulaExpression);
        }
        
        /// <summary>
        /// 获取公式表达式值
        /// </summary>
        /// <param name="context">上下文</param>
        /// <param name="dicFieldAlias">源单字段-ParameterX映射</param>
        /// <param name="businessInfo">源单业务元素</param>
        /// <param name="dynamicRows">源单数据</param>
        /// <param name="expression">表达式</param>
        /// <returns></returns>
        public static object GetExpressionValue(List<DynamicObject> dynamicRows,
            Dictionary<string, string> dicFieldAlias, BusinessInfo businessInfo,
            Context context, BOSExpression expression)
        {
            // A null expression returns true here, which differs from SoureValue's null result.
            if (expression == null)
                return true;
            // The wrapper maps field names to source row values through dicFieldAlias, and
            // TryGetMember serves each field read in the formula.
            ConvertDynamicRows convertSouData = new ConvertDynamicRows(dynamicRows, dicFieldAlias, businessInfo);
            
            //表达式上下文
            ExpressionContext bContext = new BOSExpressionContext(context).BindGetField(convertSouData.TryGetMember);
                
            //获取公式返回值
            object value = CalcExprParser.DefaultEvaluator.Run(expression, bContext);
            // Base data results come back wrapped and are unwrapped with GetValue.
            if (value is ConvertBaseDataField)
            {
                return ((ConvertBaseDataField)value).GetValue();
            }
            return value;
        }
    }
}
