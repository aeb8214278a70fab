/*
 * Static helpers used while parsing and sending business warnings. They fill message text and
 * mobile styles from row variables, merge or clone dictionaries and JSON, load warning-solution
 * records and form metadata, and read locale values with a fallback LCID. Variable values come
 * from a value reader or from base-data reference lookups, and are then either serialized to JSON
 * or substituted into titles and content by plain string replacement. The class holds no state;
 * the loaders go through the metadata and database services using the caller's Context, and debug
 * logging depends on the _warnparselog app setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Warn.Parser;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.App.Core.Warn.Data;
using Kingdee.BOS.App.Core.Warn.Summary;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.Warn.XunTongHanlder;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Core.SqlBuilder;
using System.Data;

namespace Kingdee.BOS.App.Core.Warn
{

    /// <summary>
    /// 业务预警解析服务类
    /// </summary>
    public static class WarnParserHelper
    {
        /// <summary>
        /// Builds a JSON object keyed by each field's Field name. Base-data number and name
        /// variables read the referenced number or name directly. Every other variable tries the
        /// reader's display value first and falls back to its raw value. Null values are skipped,
        /// and for repeated keys the first non-null value wins: two fields named F1 with values
        /// null then 5 yield {F1:5}.
        /// </summary>
        public static string GetWarnVariableDispalyJsonString(IVariableValueReader wariableValueReader,WarnRowData rowData,List<LightAppDisplayField> warnNameVariableFields)
        {
            Dictionary<string, object> dictValue = new Dictionary<string, object>();
            object value;
            string key;
            foreach (var field in warnNameVariableFields)
            {
                value = null;
                key = field.Field;
                //从新方法里面取第一个基础资料字段
                if (field.WarnVariableType == Kingdee.BOS.Core.Warn.LlightApp.WarnVariableType.WarnNameBaseDataNumber && field.FormField is BaseDataField)
                {
                    value = BaseFieldVariableValueReader.GetRefNumberValue(rowData, field.FormField as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField);
                }
                else if (field.WarnVariableType == Kingdee.BOS.Core.Warn.LlightApp.WarnVariableType.WarnNameBaseDataName && field.FormField is BaseDataField)//WarnNameBaseDataName
                {
                    value = BaseFieldVariableValueReader.GetRefNameValue(rowData, field.FormField as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField);
                }
                else if(!wariableValueReader.TryGetDisplayValue(rowData, field, out value))
                {
                    wariableValueReader.TryGetValue(rowData, field, out value);
                }
                if (value != null&& !dictValue.ContainsKey(key))
                {
                    dictValue.Add(field.Field, value);
                }
            }
            return KDObjectConverter.SerializeObject(dictValue);
        }

        /// <summary>
        /// Parses jsonString as a flat string-to-string map and copies it into a JSONObject, then
        /// lays keyValues over it. For example, {"a":"1"} with a=2 and b=3 gives a=2, b=3. An
        /// existing key is removed before it is added again, so the new value replaces the source
        /// value.
        /// </summary>
        public static string AddKeyValueToKeyValueString(string jsonString, Dictionary<string, string> keyValues)
        {
            Dictionary<string, string> keyValuesSource = KDObjectConverter.DeserializeObject(jsonString, typeof(Dictionary<string, string>)) as Dictionary<string, string>;
            JSONObject jsonObj = new JSONObject();
            foreach (var sourceItem in keyValuesSource)
            {
                jsonObj.Add(sourceItem.Key, sourceItem.Value);
            }
            foreach (var kv in keyValues)
            {
                if (jsonObj.ContainsKey(kv.Key))
                    jsonObj.Remove(kv.Key);
                jsonObj.Add(kv.Key, kv.Value);
            }
            return jsonObj.ToJSONString();
        }

        /// <summary>
        /// Makes a shallow copy using the default key comparer. A source dictionary built with a
        /// case-insensitive comparer loses that behavior in the copy.
        /// </summary>
        public static Dictionary<string, string> CloneDictionary(Dictionary<string, string> dict)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var item in dict)
            {
                result.Add(item.Key, item.Value);
            }
            return result;
        }

        /// <summary>
        /// Merges dict2 into dict in place; the indexer overwrites existing keys, so dict2 wins on
        /// conflicts.
        /// </summary>
        public static void AddRangeDictionary(Dictionary<string, string> dict, Dictionary<string, string> dict2)
        {
            foreach (var item in dict2)
            {
                dict[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Works on a deep clone, so the input JSON is left unchanged; entries from dict2 overwrite
        /// same-named keys in the returned copy.
        /// </summary>
        public static JSONObject AddDictionaryToJson<TValue>(JSONObject json, Dictionary<string, TValue> dict2)
        {
            JSONObject jsonResult = json.DeepClone();
            foreach (var item in dict2)
            {
                jsonResult[item.Key] = item.Value;
            }
            return jsonResult;
        }

        /// <summary>
        /// Applies one variable value to a mobile message in one of three ways. It updates an
        /// existing style that matches both the key and the title flag; or, when the app builds its
        /// own mobile layout, it appends a new style; otherwise it replaces the key text inside
        /// Title or Content. A null message returns with no change, and a null value is treated as
        /// an empty string.
        /// </summary>
        public static void AddWarnMobileMessageStyle(WarnMobileMessage mobileMessage, string key, string value, bool isTitle)
        {
            if (mobileMessage == null)
                return;
            var style = mobileMessage.Styles.FirstOrDefault(x => x.Key == key && x.IsTitle == isTitle);
            value = value ?? "";
            if (style != null)
            {
                // Value keeps the raw text; only DisplayValue receives the type-formatted text.
                style.Value = value;
                //最终显示值类型转换
                double valueDouble = 0;
                DateTime valueDateTime;
                // Formatting applies only when parsing succeeds; otherwise the raw text is shown.
                // A Money value of 1234.5 becomes 1,234.50 under a culture using comma grouping. A
                // parsable date keeps only yyyy-MM-dd for ShortDateTime, or yyyy-MM-dd HH:mm:ss
                // for LongDateTime.
                switch(style.VariableType)
                {
                    case "Money":
                        if (double.TryParse(value, out valueDouble))
                        {
                            value = string.Format("{0:n}", valueDouble);
                        }
                        break;
                    case "ShortDateTime":
                        if (DateTime.TryParse(value, out valueDateTime))
                        {
                            value = valueDateTime.ToString("yyyy-MM-dd");
                        }
                        break;
                    case "LongDateTime":
                        if (DateTime.TryParse(value, out valueDateTime))
                        {
                            value = valueDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        break;
                }
                style.DisplayValue = value;
                return;
            }
            //内置移动端机制不额外增加字段能力
            if (mobileMessage.IsMobileStyleByAppSelf)
            {
                // A new style has no VariableType, so Value and DisplayValue both take the
                // unformatted text.
                style = new WarnMobileMessageStyle()
                {
                    Key = key,
                    IsTitle = isTitle,
                    Value = value,
                    DisplayValue = value
                };
                mobileMessage.Styles.Add(style);
                return;
            }
            //按照旧方法进行增加
            if (isTitle)
                mobileMessage.Title = mobileMessage.Title.Replace(key, value);
            else
                mobileMessage.Content = mobileMessage.Content.Replace(key, value);
        }

        /// <summary>
        /// Sets a public instance property found by exact, case-sensitive name through reflection.
        /// An unknown name is silently ignored, while a value of the wrong type makes SetValue
        /// throw.
        /// </summary>
        public static void SetPropertyField(object obj, string field, object value)
        {
            var type = obj.GetType();
            var property = type.GetProperty(field);
            if(property!=null)
            property.SetValue(obj, value, null);
        }

        /// <summary>
        /// Collects the text of every successive regex match in order; no match returns an empty
        /// list.
        /// </summary>
        private static List<string> GetMatchValue(string str, string pattern)
        {
            Match mc;
            List<string> strResult = new List<string>();
            mc = Regex.Match(str, pattern);
            if (mc.Success)
            {
                while (mc.Success)
                {
                    strResult.Add(mc.Value);
                    mc = mc.NextMatch();
                }
            }
            return strResult;
        }

        /// <summary>
        /// Returns null both for a missing field and for a field whose stored value is null, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static object TryGetRowDataValue(WarnRowData rowData, string field)
        {
            if (rowData.IsExistsField(field))
            {
                return rowData[field];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the name up in the object's type metadata; a null Properties collection counts as
        /// missing.
        /// </summary>
        public static bool IsExistsField(DynamicObject dynamicObject, string field)
        {
            if ((dynamicObject.DynamicObjectType.Properties != null) && (dynamicObject.DynamicObjectType.Properties.ContainsKey(field)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The cast assumes the loaded metadata for formid is a FormMetadata.
        /// </summary>
        public static FormMetadata GetFormMetadata(Context ctx, string formid)
        {
            return (FormMetadata)ServiceHelper.GetService<IMetaDataService>().Load(ctx, formid, true);
        }

        /// <summary>
        /// 记录debug日志
        /// </summary>
        /// <param name="msgFormat"></param>
        /// <param name="args"></param>
        public static void Debug(string msgFormat, params object[] args)
        {
            // Logs only when the setting equals "on" exactly. string.Format runs only when args
            // are supplied, so a message containing braces but no args is logged unchanged.
            bool openDebugMSG = false;
            var parseLogSettingValue = KDConfiguration.Current.GetAppSettingItemValue("_warnparselog");
            if (parseLogSettingValue == "on")
            {
                openDebugMSG = true;
            }
            if (openDebugMSG)
            {
                string msg = msgFormat;
                if (args != null && args.Length > 0)
                    msg = string.Format(msgFormat, args);
                Logger.Debug("BUSWARN", msg);
            }
        }

        /// <summary>
        /// 消息文本变量替换
        /// </summary>
        /// <param name="str">需要替换的消息文本</param>
        /// <param name="fieldValues">消息变量</param>
        /// <returns>替换后的消息文本</returns>
        public static string WarnVariableFieldReplace(string str, IEnumerable<WarnVariableFieldValue> fieldValues)
        {
            // Replaces the variables one after another, so a later replacement can also hit text
            // produced by an earlier one. An empty field name would make String.Replace throw.
            string tmpStr = str;
            foreach (var value in fieldValues)
            {
                tmpStr = tmpStr.Replace(value.WarnVariableField.Field, value.ValueString);
            }
            return tmpStr;
        }

        /// <summary>
        /// Uses the same sequential replacement; when format is given, each value is wrapped first,
        /// so format "[{0}]" turns value 12 into [12].
        /// </summary>
        public static string SummaryFieldReplace(string str, IEnumerable<SummaryField> summaryFields,string format=null)
        {
            string tmpStr = str;
            foreach (var value in summaryFields)
            {
                if(format==null)
                    tmpStr = tmpStr.Replace(value.WarnVariableField.Field, value.ValueString);
                else
                    tmpStr = tmpStr.Replace(value.WarnVariableField.Field, string.Format(format, value.ValueString));
            }
            return tmpStr;
        }

        /// <summary>
        /// Copies every entry of valueDict2 into valueDict1 through Set; valueDict2 itself is not
        /// modified.
        /// </summary>
        public static void MegertDictionary(VariableValueDictionary valueDict1, VariableValueDictionary valueDict2)
        {
            foreach (var item in valueDict2.KeyValues)
            {
                valueDict1.Set(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 获取预警解决方案的数据源
        /// </summary>
        /// <returns></returns>
        public static DynamicObject GetWarnSolutionDynamicData(ParsingContext parsingContext)
        {
            // Queries the solution record whose primary key equals the schedule's WarnId,
            // selecting the message variables that do not come from the warning data source. The
            // id is placed inside the filter text with single quotes doubled, and a null id
            // becomes an empty string. Returns the first row, or null when no row matches.
            var pkFieldName = parsingContext.WarnSolutionBusinessInfo.GetForm().PkFieldName;
            //查询必要字段及解决方案字段
            QueryInfo queryInfo = new QueryInfo(parsingContext.WarnSolutionBusinessInfo);
            //根据WarnID查找解决方案
            List<WarnMessageVeriable> filedVar = parsingContext.WarnMessage.MessageVariablies.Where(x => !x.IsBelongToWarnDataSource).ToList();
            //取得解决方案字段
            string actWhereExp = pkFieldName + "='" + (parsingContext.WarnSchedule.WarnId ?? "").Replace("'", "''") + "'";
            SqlBuilderParameter sqlBuilderParameter = new ParameterFilterBuilder().CreateSqlFilterParam(queryInfo, filedVar ,actWhereExp);
            //根据解决方案解析业务数据
            DynamicObject[] solutionData = DBServiceHelper.LoadDynamicObjectData(parsingContext.Context, queryInfo, sqlBuilderParameter);
            if (solutionData.Length > 0)
            {
                return solutionData[0];
            }
            return null;
        }

        /// <summary>
        /// Loads the whole solution object by WarnId through DBServiceHelper.Load rather than a
        /// filtered query, returning the first row or null.
        /// </summary>
        public static DynamicObject GetWarnSolutionData(ParsingContext parsingContext)
        {
            //查询必要字段及解决方案字段
            string warnId = parsingContext.WarnSchedule.WarnId;
            QueryInfo queryInfo = new QueryInfo(parsingContext.WarnSolutionBusinessInfo);
            DynamicObjectType warnSolutionDynamicObjectType = parsingContext.WarnSolutionBusinessInfo.GetDynamicObjectType();
            //根据解决方案解析业务数据
            DynamicObject[] solutionData = DBServiceHelper.Load(parsingContext.Context, new object[] { warnId }, warnSolutionDynamicObjectType, false);

            if (solutionData.Length > 0)
            {
                return solutionData[0];
            }
            return null;
        }

        /// <summary>
        /// Same full-object load as the overload above, but with an explicit context, business info
        /// and id.
        /// </summary>
        public static DynamicObject GetWarnSolutionData(Context ctx,BusinessInfo warnSolutionBusinessInfo,string id)
        {
            QueryInfo queryInfo = new QueryInfo(warnSolutionBusinessInfo);
            DynamicObjectType warnSolutionDynamicObjectType = warnSolutionBusinessInfo.GetDynamicObjectType();
            //根据解决方案解析业务数据
            DynamicObject[] solutionData = DBServiceHelper.Load(ctx, new object[] {id }, warnSolutionDynamicObjectType, false);

            if (solutionData.Length > 0)
            {
                return solutionData[0];
            }
            return null;
        }

        /// <summary>
        /// Strings at or under length are returned unchanged, as are null and empty strings. A
        /// longer string keeps length-1 characters plus "...", so length 5 turns "abcdefgh" into
        /// "abcd..." (7 characters). When truncation happens, length must be at least 1.
        /// </summary>
        public static string Substring(string str, int length)
        {
            if (!ObjectUtils.IsNullOrEmpty(str))
            {
                if (str.Length > length)
                {
                    str = str.Substring(0, length - 1) + "...";
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the text for lcid, falling back to defalutLCID (2052 unless given) when that
        /// text is null, empty or whitespace. The fallback text itself may still be empty.
        /// </summary>
        public static string GetValueString(LocaleValue localeValue, int lcid, int defalutLCID = 2052)
        {
            var valueString = localeValue[lcid];
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(valueString))
                return valueString;
            return localeValue[defalutLCID];
        }

        /// <summary>
        /// Copies every language entry into a new LocaleValue, so later edits to the copy leave the
        /// source untouched.
        /// </summary>
        public static LocaleValue CloneValue(this LocaleValue localeValue)
        {
            LocaleValue newValue = new LocaleValue();
            foreach (var kv in localeValue)
            {
                newValue[kv.Key] = kv.Value;
            }
            return newValue;
        }

        /// <summary>
        /// Returns a new list holding all of strList1 as it is, duplicates and nulls included. Each
        /// non-null item of strList2 is then added only if no case-insensitive match is already
        /// present, so [A] merged with [a, B, b, null] gives [A, B].
        /// </summary>
        public static List<string> MargeListIgnoreCase(List<string> strList1,List<string> strList2)
        {
            List<string> result = strList1.ToList();
            foreach (var key in strList2)
            {
                if (key == null)
                    continue;
                if (!result.Any(c => key.EqualsIgnoreCase(c)))
                    result.Add(key);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the root table or its entity is missing.
        /// </summary>
        public static string GetEntryPkFieldName(BusinessInfo businessInfo)
        {
            if (businessInfo.RootTable!=null && businessInfo.RootTable.Entity!=null)
            {
                return businessInfo.RootTable.Entity.EntryPkFieldName;
            }
            return null;
        }

        /// <summary>
        /// Field names are upper-cased with the invariant culture. Variables from the warning data
        /// source get the Database type and all others get Formula.
        /// </summary>
        public static List<WarnVariableField> ConvertToWarnVariableField(List<WarnMessageVeriable> messageVariablies)
        {
            var warnVariableFields = (from c in messageVariablies
                                      select new WarnVariableField(c.FiledName.ToUpperInvariant())
                                      {
                                          FormField = c.Field,
                                          WarnVariableType = c.IsBelongToWarnDataSource? Kingdee.BOS.Core.Warn.LlightApp.WarnVariableType.Database: Kingdee.BOS.Core.Warn.LlightApp.WarnVariableType.Formula,
                                          MessageVeriable = c,
                                          Key = c.Key
                                      }).ToList();
            return warnVariableFields;
        }

        /// <summary>
        /// 获取所有语言的报错文本，
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="description"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static LocaleValue LoadAllLanguageValue(Context ctx,string description, string resourceId)
        {
            // Loads the resource text for every system language of the context under the BAS
            // subsystem, with no format arguments.
            return Kingdee.BOS.Core.Util.MultiLangUtil.LoadLanguageValue(ctx.SysLanguages, description, resourceId, SubSystemType.BAS, new object[0]);
        }

        /// <summary>
        /// 获取所有语言的报错文本，
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="description"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public static LocaleValue FormatAllLanguageValue(Context ctx, string description, string resourceId, params object[] args)
        {
            // Without args, the loaded value is returned as it is. With args, each language entry
            // is formatted separately with the same args into a new LocaleValue.
            var rValue = Kingdee.BOS.Core.Util.MultiLangUtil.LoadLanguageValue(ctx.SysLanguages, description, resourceId, SubSystemType.BAS);
            if (args != null && args.Length > 0)
            {
                LocaleValue formatValues = new LocaleValue();
                foreach (var valueItem in rValue)
                {
                    formatValues[valueItem.Key] = string.Format(valueItem.Value, args);
                }
                return formatValues;
            }
            return rValue;
        }

        /// <summary>
        /// Applies the string overload's truncation rule to each language entry in a new
        /// LocaleValue, so length 5 turns "abcdefgh" into "abcd...".
        /// </summary>
        public static LocaleValue Substring(LocaleValue strLocaleValue, int length)
        {
            LocaleValue result = new LocaleValue();
            foreach (var item in strLocaleValue)
            {
                var str = item.Value;
                if (!ObjectUtils.IsNullOrEmpty(str))
                {
                    if (str.Length > length)
                    {
                        str = str.Substring(0, length - 1) + "...";
                    }
                }
                result[item.Key] = str;
            }
          
            return result;
        }

        /// <summary>
        /// Uses the user's locale LCID, or 2052 when the context has no user locale.
        /// </summary>
        public static int GetLCID(Context ctx)
        {
            int LCID = 2052;
            if (ctx.UserLocale != null)
            {
                LCID = ctx.UserLocale.LCID;
            }
            return LCID;
        }

        /// <summary>
        /// Performs the same metadata load as GetFormMetadata but returns only its BusinessInfo.
        /// </summary>
        public static BusinessInfo GetFormMetadataBusinessInfo(Context ctx, string strObjectTypeId)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();

            return ((FormMetadata)metaDataService.Load(ctx, strObjectTypeId, true)).BusinessInfo;
        }

    }
}
