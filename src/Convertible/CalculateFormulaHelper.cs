/*
 * Evaluates a conversion-rule formula against a source row with the Kingdee.BOS.Expression.Calc
 * engine and returns the computed value. CalculateFormula either turns a bare expression into an
 * assignment to a synthetic CalculateResult item or uses an explicit assignment's left side as the
 * result key. GetValue uppercases the formula, removes dots from dotted variables, and loads every
 * variable into the calculator through AddValueToPayOp before reading the result item back. Field
 * values come from ConvertHelper.GetFieldValue using the alias map, and nothing is written back to
 * the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.Util;

namespace Kingdee.BOS.App.Core.Convertible
{
    internal static class CalculateFormulaHelper
    {
        /// <summary>
        /// Name of the synthetic result item for bare expressions; AddValueToPayOp seeds it with 0
        /// so the calculator has a value for it.
        /// </summary>
        static string CONST_CALCULATERESULT = "CalculateResult";

        /// <param name="formula">
        /// 1. 'cbrq + 10'
        /// 2. 'cbrq'
        /// 3. '[FNOTSTDRATE] = [FNOTSTDRATE] * 10'
        /// </param>
        internal static Object CalculateFormula(Context ctx, BusinessInfo info,
            Dictionary<string, string> dicFieldAlias, Object sourceRow, string formula)
        {
            // A missing business info or row, or a blank formula, yields null without evaluating
            // anything.
            if (info == null || sourceRow == null || string.IsNullOrWhiteSpace(formula))
            {
                return null;
            }

            string resultKey = string.Empty;
            string evalFormula = string.Empty;
            string[] sFields = formula.Split('=');
            // With no '=', "cbrq + 10" becomes "CalculateResult = cbrq + 10" and the result is
            // read from CalculateResult.
            if (sFields.Length == 1)
            {
                resultKey = CONST_CALCULATERESULT;
                evalFormula = string.Format("{0} = {1}", CONST_CALCULATERESULT, formula);
            }
            else
            {
                if (sFields[0].TrimStart().StartsWith("["))
                {
                    // Trims surrounding spaces, then strips the first and last characters
                    // of a bracketed left side, so "[FNOTSTDRATE] " becomes "FNOTSTDRATE".
                    sFields[0] = sFields[0].Trim();
                    sFields[0] = sFields[0].Substring(1, sFields[0].Length - 2);
                }
                // For "[FNOTSTDRATE] = [FNOTSTDRATE] * 10" the result key is FNOTSTDRATE. An
                // unbracketed left side keeps its spaces here, and GetValue trims them when
                // reading the result.
                resultKey = sFields[0];
                evalFormula = formula;
            }

            object calculateResult = GetValue(ctx, info, dicFieldAlias, sourceRow, evalFormula, resultKey);
            return calculateResult;
        }

        /// <param name="formula">'cbrq + 10'</param>
        /// <param name="resultFieldKey">'FLifeBegBalQty'</param>
        private static object GetValue(Context ctx, BusinessInfo info,
            Dictionary<string, string> dicFieldAlias, Object sourceRow, string formula, string resultFieldKey)
        {
            // Example: "FQTY = FMATERIALID.FBASEQTY * 2" becomes "FQTY = FMATERIALIDFBASEQTY * 2",
            // because engine variable names carry no dots; AddValueToPayOp registers the same
            // dot-free names.
            string sRResult = formula.ToUpperInvariant();
            string[] sParaKeys = CalcExprParser.GetExprVariables(sRResult);
            int i;
            string eachStr;
            for (i = 0; i < sParaKeys.Length; i++)
            {

                if (sParaKeys[i].Contains("."))
                {
                    eachStr = sParaKeys[i];
                    sRResult = sRResult.Replace(eachStr.ToUpperInvariant(), eachStr.ToUpperInvariant().Replace(".", ""));
                }
            }

            Kingdee.BOS.Expression.Calc PayOp = new Kingdee.BOS.Expression.Calc();
            PayOp.Formula = sRResult;
            AddValueToPayOp(ctx, info, dicFieldAlias, sourceRow, sParaKeys, PayOp);
            PayOp.CalcFormula();
            // The result key is read with dots removed and trimmed, matching how variables were
            // renamed.
            return PayOp.GetItemValue(resultFieldKey.Replace(".", "").Trim());
        }

        /// <summary>
        /// 把单据公式字段，转换成变量表达式，取得相应的字段列表及其值
        /// </summary>
        private static void AddValueToPayOp(Context ctx, BusinessInfo info,
            Dictionary<string, string> dicFieldAlias, Object sourceRow, string[] sParaKeys, Kingdee.BOS.Expression.Calc PayOp)
        {

            // Every variable of the formula is given a value, including the result key on the left
            // of '='.
            Kingdee.BOS.Expression.SysFuncParser funParser = Kingdee.BOS.Expression.SysFuncParser.GetSysFuncParser(ctx);
            for (int nIndex = sParaKeys.GetLowerBound(0); nIndex <= sParaKeys.GetUpperBound(0); nIndex++)
            {
                string sKey = sParaKeys[nIndex].Trim();

                string field;
                string subField;
                ParseFieldAndSubField(sKey, out field, out subField);

                object objValue = null;

                //如果是方法，调用，取方法调用的返回值
                if (funParser.MapMethods.ContainsKey(field.ToLowerInvariant()))
                {
                    objValue = funParser.Execte(funParser.MapMethods[field.ToLowerInvariant()].ToString(), null);
                }
                else
                {
                    Field sf = info.GetField(field);
                    //直接变量，不存在于业务元数据中，取本身
                    if (sf == null)
                    {
                        // A name that is not a field is a literal with quotes removed. The
                        // synthetic result name, which arrives uppercased from the formula,
                        // matches CalculateResult ignoring case and starts at 0.
                        objValue = field.Replace("\"", "");
                        if (StringUtils.EqualsIgnoreCase(field, CONST_CALCULATERESULT))
                        {
                            objValue = 0;
                        }
                    }
                    else
                    {
                        // The whole key, sub part included, is passed so GetFieldValue can resolve
                        // "Field.Sub" through the alias map.
                        objValue = ConvertHelper.GetFieldValue(ctx, sourceRow, sKey, info, dicFieldAlias);
                    }
                }

                // Items are named without dots, matching the rewritten formula text.
                AddPayNoteItem(PayOp, sKey.Replace(".", ""), objValue);
            }
        }

        /// <summary>
        /// Booleans become 1 or 0 for arithmetic. A failing AddItem is swallowed and reported only
        /// as false, which AddValueToPayOp ignores.
        /// </summary>
        private static bool AddPayNoteItem(Kingdee.BOS.Expression.Calc PayNote, string strName, object objVal)
        {
            try
            {
                if (objVal != null && objVal is bool)
                {
                    if (Convert.ToBoolean(objVal))
                    {
                        objVal = 1;
                    }
                    else
                    {
                        objVal = 0;
                    }
                }

                PayNote.AddItem(strName, objVal);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 解析Key.Key间的Key与SubKey
        /// </summary>
        private static void ParseFieldAndSubField(string key, out string sField, out string subField)
        {
            // Only a key with exactly one dot is split into field and sub key. "A.B.C" stays whole
            // as the field key with an empty sub key.
            string sKey = key.Trim();
            string[] fields = sKey.Split('.');
            sField = sKey;
            subField = "";
            if (fields.Length == 2)
            {
                sField = fields[0];
                subField = fields[1];
            }
        }
    }
}
