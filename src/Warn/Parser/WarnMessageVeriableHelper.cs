/*
 * Parses warning-message templates into variable lists, reads each variable's value from bill or
 * report data, and substitutes those values back into text. A template is parsed with
 * GetVeriablesListFromString, and the lists for each language are merged with
 * MegerVeriableListNotRepeat. GetMessageVeriableByKey finds the variable for a placeholder.
 * GetVeriableValueFormData or GetVeriableValueFormReportData produces its text.
 * TextReplaceByVariables or ReplaceFieldFormatByVariables then replaces the placeholders.
 * TryGetVerableDispalyValueFormData caches the resolved field on the variable object, so that
 * object carries state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 预警消息判断变量值的辅助类
    /// </summary>
    public partial class WarnMessageVeriableHelper
    {
        /// <summary>
        /// 内容区域变量替换
        /// </summary>
        /// <param name="strFormat"></param>
        /// <param name="variableValueDict"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public static string TextReplaceByVariables(string strFormat, VariableValueDictionary variableValueDict, int lcid)
        {
            string resultValue = strFormat;
            // Text without any "{" is returned unchanged, and the dictionary is not scanned.
            if (!resultValue.Contains("{")) return resultValue;

            foreach (var item in variableValueDict.KeyValues)
            {
                // Keys are replaced as literal substrings, in the dictionary's enumeration order.
                // A value inserted by one key can therefore be rewritten by a later key whose text
                // it contains.
                if (resultValue.Contains(item.Key))
                {
                    // A localized value is fetched only for keys that actually occur in the text.
                    string ret = variableValueDict.GetValue(item.Key, lcid);
                    resultValue = resultValue.Replace(item.Key, ret);
                }
            }


            return resultValue;
        }

        /// <summary>
        /// 变量替换
        /// </summary>
        /// <param name="strFieldFormat"></param>
        /// <param name="variableKeyValues">预警消息变量</param>
        /// <returns></returns>
        public static string ReplaceFieldFormatByVariables(string strFieldFormat, Dictionary<string, string> variableKeyValues)
        {

            // This mirrors TextReplaceByVariables, but it takes plain string values instead of
            // language-dependent ones.
            if (strFieldFormat.Contains("{"))
            {
                foreach (string item in variableKeyValues.Keys)
                {
                    if (strFieldFormat.Contains(item))
                    {
                        strFieldFormat = strFieldFormat.Replace(item, variableKeyValues[item]);
                    }
                }
            }

            return strFieldFormat;

        }


        public static WarnMessageVeriable GetMessageVeriableByKey(IEnumerable<WarnMessageVeriable> messageVariablies, string key)
        {
            // Braces are stripped before comparing, so "{FEntity.FQTY}" is looked up as
            // "FEntity.FQTY".
            key = key.Replace("{", "").Replace("}", "");
            if (messageVariablies != null)
            {
                foreach (WarnMessageVeriable item in messageVariablies)
                {
                    // Variables that have a Key are matched on it alone. Variables without one are
                    // matched on "EntityKey.FiledName". Both comparisons are case-sensitive.
                    if (item.Key != null)
                    {
                        if (item.Key == key)
                        {
                            return item;
                        }
                    }
                    else
                    {
                        // For example, EntityKey "FBillHead" and FiledName "FDate" give
                        // "FBillHead.FDate".
                        string ffKey = string.Format("{0}.{1}", item.EntityKey, item.FiledName);
                        if (ffKey == key)
                        {
                            return item;
                        }
                    }

                }
            }

            return null;
        }

        /// <summary>
        /// 从报表的预警数据中取值
        /// </summary>
        /// <param name="warnRowData"></param>
        /// <param name="fieldFormat"></param>
        public static string GetVeriableValueFormReportData(WarnRowData warnRowData, string fieldFormat)
        {
            // The column name is the text after the first dot with '}' removed, so "{Report.FQty}"
            // reads column "FQty". The format must contain a dot.
            return warnRowData[fieldFormat.Split('.')[1].Replace("}", "")].ToString();
        }

        /// <summary>
        /// 从单据数据中取预警变量的值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataMetadata"></param>
        /// <param name="veriable"></param>
        /// <param name="lcid"></param>
        /// <returns></returns>
        public static string GetVeriableValueFormData(DynamicObject data, FormMetadata dataMetadata, WarnMessageVeriable veriable, int? lcid = null)
        {
            var info = dataMetadata.BusinessInfo;
            string strValue = string.Empty;

            // Base-data fields go through GetVeriableRefValue. All other fields are read directly
            // from the data object.
            if (veriable.IsBaseDataField)
            {
                strValue = GetVeriableRefValue(dataMetadata, data, veriable, info);
            }
            else
            {

                string[] arr = veriable.Key.Split('.');
                // "FEntity.FQTY" yields "FQTY", and a key without a dot such as "FQTY" is used as
                // is.
                var key = arr.Length > 1 ? arr[arr.Length - 1] : arr[0];// 这里取最后一个是为了兼容取单据体的字段 如 FEntity.FQTY

                var fieldObj = info.GetField(key);

                // Decimal fields of the warning data source get formatted text here. Any other
                // field falls through to the raw property value.
                if (!TryGetVerableDispalyValueFormData(data, veriable, info, out strValue))
                {
                    // A null property value becomes an empty string instead of failing.
                    strValue = Convert.ToString(data[key] ?? string.Empty);
                    if (veriable.IsBillStatusField)
                    {
                        if (lcid.HasValue)
                        {
                            // For bill-status fields the stored code is mapped to its status name,
                            // and lcid selects the language entry. First throws if no StatusItems
                            // entry has that code.
                            strValue = veriable.StatusItems.First(x => x.StatusValue == strValue).StatusName[lcid.Value];
                        }
                        else
                        {
                            strValue = veriable.StatusItems.First(x => x.StatusValue == strValue).StatusName;
                        }
                    }
                }
            }

            return strValue;

        }

        /// <summary>
        /// 考虑小数点显示
        /// </summary>
        /// <param name="data"></param>
        /// <param name="veriable"></param>
        /// <param name="info"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryGetVerableDispalyValueFormData(DynamicObject data, WarnMessageVeriable veriable, BusinessInfo info, out string value)
        {
            value = string.Empty;

            // Only variables belonging to the warning data source are considered for decimal
            // formatting.
            if (veriable.IsBelongToWarnDataSource)
            {
                // The field found by name is stored on the variable, so later calls with the same
                // object skip the lookup.
                if (veriable.Field == null)
                {
                    var field = info.GetField(veriable.FiledName);
                    if (field != null)
                    {
                        veriable.Field = field;
                    }
                }

                if (veriable.Field == null)
                {
                    return false;
                }

                if (veriable.Field is DecimalField)
                {
                    // The value is read by FiledName, not by the possibly entity-qualified Key.
                    value = Convert.ToString(data[veriable.FiledName] ?? string.Empty); // 取值 2.968000

                    // Two decimals are forced. "2.968000" becomes "2.97", or "2.968" when the
                    // field displays real precision.
                    value = FormatDisplayValue(veriable.Field as DecimalField, value, 2);
                    return true;
                }
            }

            // 判断是否需要考虑小数显示
            return false;
        }

        internal static string FormatDisplayValue(DecimalField field, string value, short iDecimal)
        {
            string text = value;
            // Values that already have exactly iDecimal digits after the dot are left as they are,
            // and so are blank ones. Without a dot, IndexOf returns -1 and the count equals the
            // length: "5" gives 1, which is not 2, so it becomes "5.00".
            if (value.Trim().Length != 0 && value.Length - value.IndexOf(".") - 1 != (int)iDecimal)
            {
                // Group separators are removed so that decimal.Parse accepts values such as
                // "1,234.5".
                value = value.Replace(",", "");
                decimal num = decimal.Parse(value);
                if (field.DisplayByReallyPrecision || (int)iDecimal == -1)
                {
                    // "#.##########" keeps up to ten decimals and drops trailing zeros. Zero
                    // formats as an empty string, which GetReallyPrecisionString turns into "0".
                    text = GetReallyPrecisionString(num.ToString("#.##########"));
                }
                else
                {
                    text = string.Format("{0:F" + (int)iDecimal + "}", num);
                }
            }
            return text;
        }

        internal static string GetReallyPrecisionString(string strValue)
        {
            // This covers the empty result that "#.##########" produces for zero.
            if (strValue.Length == 0)
            {
                return "0";
            }
            return strValue;
        }

        #region 解析变量方法

        /// <summary>
        /// 从字符串中解析出变量列表
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static List<WarnMessageVeriable> GetVeriablesListFromString(String inputString, bool isReportDataSource)
        {
            // 定义返回值
            List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();

            // 利用变量特征判断是否属于变量
            // 规则： {业务数据包.数据项标识}
            Match m = Regex.Match(inputString, @"{\w+.\w+}");  //解析主表字段变量(主体表的变量)
            // The pattern's middle character is any character, so a single name of three or more
            // word characters such as "{FQty}" also matches. Such names reach the one-element
            // branch below.
            if (m.Success)
            {
                while (m.Success)
                {
                    //获取变量完整名称
                    string key = m.Value;

                    // 解析变量
                    if (key == "{WarnResult.Count}") { m = m.NextMatch(); continue; }  //预警结果数量特殊处理  
                    // "{FBillHead.FDate}" splits into ["FBillHead","FDate"], and "{FQty}" splits
                    // into ["FQty"].
                    string[] arr = key.Split(new char[] { '{', '}', '.' }, StringSplitOptions.RemoveEmptyEntries);
                    WarnMessageVeriable veriable;
                    // An entity/field pair already in the list, compared case-insensitively, is
                    // skipped, so repeated placeholders produce one variable.
                    if (arr.Length == 2 && variables.Count(x => x.EntityKey != null && x.EntityKey.ToUpperInvariant() == arr[0].ToUpperInvariant() && x.FiledName.ToUpperInvariant() == arr[1].ToUpperInvariant()) == 0)
                    {
                        veriable = new WarnMessageVeriable { EntityKey = arr[0], FiledName = arr[1] };
                        variables.Add(veriable);
                    }
                    else if (arr.Length == 1)
                    {
                        // Single names are kept only for report sources, deduplicated by field
                        // name. Setting Key lets GetMessageVeriableByKey match them without an
                        // entity.
                        if (isReportDataSource && variables.Count(x => x.FiledName.ToUpperInvariant() == arr[0].ToUpperInvariant()) == 0)
                        {
                            veriable = new WarnMessageVeriable { Key = arr[0], FiledName = arr[0] };
                            variables.Add(veriable);
                        }
                    }

                    // 处理下一个匹配结果
                    m = m.NextMatch();
                }
            }

            return variables;
        }

        /// <summary>
        /// 合并国际化信息中用到的业务变量，合并后业务变量不重复
        /// </summary>
        /// <param name="strLocaleValue"></param>
        /// <returns></returns>
        public static List<WarnMessageVeriable> GetVeriablesListFromString(LocaleValue strLocaleValue, bool isReportDataSource)
        {
            List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
            // A null locale value yields an empty list, not an exception.
            if (strLocaleValue == null)
            {
                return variables;
            }

            foreach (KeyValuePair<int, string> kv in strLocaleValue)
            {
                var strValue = kv.Value;
                if (!strValue.IsEmpty())
                {
                    var veriableList = WarnMessageVeriableHelper.GetVeriablesListFromString(strValue, isReportDataSource);
                    // Each language's text is parsed separately and merged, so a variable used in
                    // several translations appears once.
                    variables = WarnMessageVeriableHelper.MegerVeriableListNotRepeat(variables, veriableList);
                }
            }

            return variables;
        }
        /// <summary>
        /// /去掉集合中重复的变量
        /// </summary>
        /// <param name="veriableList"></param>
        /// <returns></returns>
        public static List<WarnMessageVeriable> DistinctVeriableList(List<WarnMessageVeriable> veriableList)
        {
            List<WarnMessageVeriable> variables = new List<WarnMessageVeriable>();
            List<string> keyList = new List<string>();
            foreach (WarnMessageVeriable item in veriableList)
            {
                // Deduplication uses only the upper-cased field name and keeps the first
                // occurrence. Two entities with the same field name collapse to one variable.
                if (!keyList.Contains(item.FiledName.ToUpperInvariant()))
                {
                    keyList.Add(item.FiledName.ToUpperInvariant());
                    variables.Add(item);
                }
            }
            return variables;
        }

        /// <summary>
        /// 合并变量集合，合并后的变量不重复
        /// </summary>
        /// <param name="veriableList1"></param>
        /// <param name="veriableList2"></param>
        /// <returns></returns>
        public static List<WarnMessageVeriable> MegerVeriableListNotRepeat(List<WarnMessageVeriable> veriableList1, List<WarnMessageVeriable> veriableList2)
        {
            // The first list is copied, so neither input list is modified.
            List<WarnMessageVeriable> veriables = veriableList1.ToList();
            foreach (WarnMessageVeriable item in veriableList2)
            {
                bool blnExist = false;
                foreach (WarnMessageVeriable item1 in veriableList1)
                {
                    //item 2 值必须校验。因为预警的下钻URL变量都是基本数据类型、系统变量都没加 {} 所以都不解析
                    if (item.FiledName != null
                        && item.EntityKey != null
                        && item1.FiledName != null
                        && item1.EntityKey != null
                        && item1.FiledName.ToUpperInvariant() == item.FiledName.ToUpperInvariant()
                        && item1.EntityKey.ToUpperInvariant() == item.EntityKey.ToUpperInvariant()
                        )
                    {
                        blnExist = true;
                        break;
                    }

                }
                // Items are compared only against the first list, so duplicates within the second
                // list are all added. Items with a null EntityKey never match and are always
                // appended.
                if (!blnExist)
                {
                    veriables.Add(item);
                }

            }

            return veriables;
        }

        #endregion 解析变量方法
    }
}
