/*
 * Decides whether one real-time warning rule fires for one data row. Parse loads the rule's
 * regular model and reads its common and target condition lists from stored data rules. By the
 * model's ChoseCondition, it then needs either one kind of condition or both. Common conditions
 * are checked by running the rule's stored filter as SQL, narrowed to the row's primary key. Each
 * target condition becomes a 0 or 1 token; the tokens are joined with the condition's brackets and
 * & or | operators and evaluated as a JScript expression. Errors are logged and end in no warning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.RealTimeWarn.Model;
using Kingdee.BOS.BusinessEntity.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Regular;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Regular;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Microsoft.JScript.Vsa;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Contracts.Target;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class RuleParser : IRuleParser
    {
        /** 
         * @brief 规则解析
         */
        public RuleParserResult Parse(Context ctx, WarnRuleParseInfo warnRuleParseInfo)
        {
            string ruleId = Kingdee.BOS.Util.ObjectUtils.GetString(warnRuleParseInfo.WarnRule.RuleId);
            // The default of 1 does not survive a failed parse: int.TryParse writes 0 into its out
            // argument when WarnRule.Level is not an integer, so such a rule reports level 0.
            int level = 1;
            int.TryParse(warnRuleParseInfo.WarnRule.Level, out level);
            // Starts as not warning, so a missing regular model, an unknown ChoseCondition or any
            // exception below all return a result with IsWarning false.
            RuleParserResult result = new RuleParserResult
            {
                IsWarning = false,
                Levle = level,
                RuleId = ruleId,
            };
            // 解析规则
            RegularModel regular = ServiceFactory.GetService<IRegularService>(ctx).GetRegularModel(ctx, ruleId);
            try
            {
                // A model without a RegularNumber is treated as no rule at all and produces no
                // warning.
                if (regular != null && !ObjectUtils.IsNullOrEmpty(regular.RegularNumber))
                {
                    // The common and target lists come from two different data rule forms and
                    // tables, both keyed by FID; either list may come back empty if loading
                    // failed.
                    List<RegularConditionModel> comCdtModelList = GetRegularConditionModel(ctx, regular.ComConditionId, "BAS_RegularComCdt", "T_BAS_REGCONDITION");
                    List<RegularConditionModel> tarCdtModelList = GetRegularConditionModel(ctx, regular.TarConditionId, "BAS_RegularTargetCdt", "T_BAS_REGTARCONDITION");
                    // ChoseCondition "0" warns when either kind of condition holds and "1" only
                    // when both hold; any other value leaves the result unchanged.
                    if (StringUtils.EqualsIgnoreCase(regular.ChoseCondition, "0"))
                    {
                        // 满足下列其中之一条件时报警
                        this.SatisfyOneOfCondition(ctx, warnRuleParseInfo, result, comCdtModelList, tarCdtModelList);
                    }
                    else if (StringUtils.EqualsIgnoreCase(regular.ChoseCondition, "1"))
                    {
                        // 普通条件满足且指标条件也满足时报警
                        this.SatisfyComAndTarCondition(ctx, warnRuleParseInfo, result, comCdtModelList, tarCdtModelList);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from condition loading, field lookup, SQL or target lookup end up
                // here, so a broken rule is logged by its rule id and simply does not warn.
                Logger.Error("BAS", string.Format("规则解析RuleParser.Parse异常，规则条件ID：{0}", ruleId), ex);
            }            
            return result;
        }
        #region Condition
        /// <summary>
        /// Common conditions are tried first and target conditions only if they fail, so the target
        /// service is not called when the common filter already matches.
        /// </summary>
        private void SatisfyOneOfCondition(Context ctx, WarnRuleParseInfo warnRuleParseInfo, RuleParserResult ruleParserResult,
            List<RegularConditionModel> comCdtModelList, List<RegularConditionModel> tarCdtModelList)
        {
            // 1、先检查普通过滤条件
            bool hasTarCdt = tarCdtModelList != null && tarCdtModelList.Count > 0;
            // Guards the case of an empty common list, which CheckRegularComCondition counts as
            // satisfied. With target conditions but no common ones, the common branch is skipped
            // and only the targets decide. With no target conditions at all, an empty common list
            // makes the rule warn at once.
            bool isSatisfyCom = (!hasTarCdt || (comCdtModelList != null && comCdtModelList.Count > 0))
                && this.CheckRegularComCondition(ctx, comCdtModelList, warnRuleParseInfo);
            if (isSatisfyCom)
            {
                // 只需要满足1个条件
                ruleParserResult.IsWarning = true;
                return;
            }
            // 2、检查指标过滤条件
            bool isSatisfyTar = this.CheckRegularTarCondition(ctx, tarCdtModelList, warnRuleParseInfo);
            if (isSatisfyTar)
            {
                // 只需要满足1个条件
                ruleParserResult.IsWarning = true;
                return;
            }
        }

        /// <summary>
        /// Both checks always run, even when the first fails. An empty common list counts as
        /// satisfied, but an empty target list counts as failed, so a rule with no target
        /// conditions never warns in this mode.
        /// </summary>
        private void SatisfyComAndTarCondition(Context ctx, WarnRuleParseInfo warnRuleParseInfo, RuleParserResult ruleParserResult,
            List<RegularConditionModel> comCdtModelList, List<RegularConditionModel> tarCdtModelList)
        {
            // 1、先检查普通过滤条件
            bool isSatisfyCom = this.CheckRegularComCondition(ctx, comCdtModelList, warnRuleParseInfo);
            bool isSatisfyTar = this.CheckRegularTarCondition(ctx, tarCdtModelList, warnRuleParseInfo);
            //需要满足2个条件
            if (isSatisfyCom)
            {
                if (isSatisfyTar)
                {
                    ruleParserResult.IsWarning = true;
                }
            }
        }
        /// <summary>
        /// 返回规则条件模型列表
        /// </summary>
        public List<RegularConditionModel> GetRegularConditionModel(Context ctx, string conditionId, string cdtformId, string cdtTable)
        {
            // Returned unchanged when anything below throws, so callers get an empty list instead
            // of an exception.
            List<RegularConditionModel> regularConditionModelList = new List<RegularConditionModel>();
            try
            {
                DataRule dataRuleInfo = new DataRule
                {
                    Id = conditionId,
                    DataRuleFormId = cdtformId,
                    DataRuleTable = cdtTable,
                    PrimaryKey = "FID"
                };
                // The permission service fills the data rule, including its FilterSetting JSON,
                // from the given form and table.
                dataRuleInfo = ServiceFactory.GetPermissionService(ctx).GetDataRule(ctx, dataRuleInfo);
                string json = dataRuleInfo.FilterSetting;
                // The FilterSetting JSON is expected to be an array of condition models, one per
                // line of the condition grid.
                regularConditionModelList = KDObjectConverter.DeserializeObject<List<RegularConditionModel>>(json);
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("返回规则条件模型列表异常，规则条件ID： {0}，条件窗体：{1}",conditionId,cdtformId), ex);
            }
            return regularConditionModelList;
        }
      
        /// <summary>
        /// 检查普通条件
        /// </summary>
        public bool CheckRegularComCondition(Context ctx, List<RegularConditionModel> comCdtModelList, WarnRuleParseInfo warnRuleParseInfo)
        {
            // An empty or null list means no common condition is set, which counts as satisfied;
            // callers depend on this.
            if (comCdtModelList == null || comCdtModelList.Count == 0)
            {
                return true;
            }
            bool satisfy = false;
            // The list itself is only used for the emptiness test above; the actual check reads
            // the stored SQL filter of the rule's common condition.
            BusinessInfo businessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ctx, warnRuleParseInfo.ObjectTypeId);
            Form form = businessInfo.GetForm();
            object pk;
            string id = "Id";
            // Without an "Id" entry in the warning data the row cannot be matched in the database,
            // so the condition counts as not satisfied.
            if(!warnRuleParseInfo.WarnData.TryGetValue(id, out pk))
            {
                return satisfy;
            }
            // Reloads the regular model by rule id to get ComConditionId, which is the same id
            // Parse used to load the common list.
            string ruleId = Kingdee.BOS.Util.ObjectUtils.GetString(warnRuleParseInfo.WarnRule.RuleId);
            // 解析规则
            RegularModel regular = ServiceFactory.GetService<IRegularService>(ctx).GetRegularModel(ctx, ruleId);
            // 创建过滤条件
            DataRule dataRuleInfo = new DataRule
            {
                Id = regular.ComConditionId,
                DataRuleFormId = "BAS_RegularComCdt",
                DataRuleTable = "T_BAS_REGCONDITION",
                PrimaryKey = "FID"
            };
            // Unlike GetRegularConditionModel, this uses the data rule's FilterString, an SQL
            // filter, rather than its JSON condition list.
            dataRuleInfo = ServiceFactory.GetPermissionService(ctx).GetDataRule(ctx, dataRuleInfo);
            // 创建表达式(无指标条件过滤)
            satisfy = CheckIsExistDataSatisfyComCdt(ctx, businessInfo, dataRuleInfo.FilterString, pk);

            // True only when the row with this primary key also passes the stored filter.
            return satisfy;
        }      

        /// <summary>
        /// Builds the same kind of 0/1 expression as CreateTarCdtExpressStr, but tokens come from
        /// the row's own field values via CompareConditionAndValue.
        /// </summary>
        private string CreateComCdtExpressStr(Context ctx, List<RegularConditionModel> comCdtModelList, WarnRuleParseInfo warnRuleParseInfo)
        {
            // 语法全转换为 '&' '|'
            int i = 1;
            string expressStr = string.Empty;
            foreach (RegularConditionModel cdtModel in comCdtModelList)
            {
                if (!ObjectUtils.IsNullOrEmpty(cdtModel.Left))
                {
                    expressStr += cdtModel.Left;
                }
                // 每个条件替换为比较值（0or1）
                this.CompareConditionAndValue(ctx, warnRuleParseInfo, ref expressStr, cdtModel);
                if (!ObjectUtils.IsNullOrEmpty(cdtModel.Right))
                {
                    expressStr += cdtModel.Right;
                }
                // No operator follows the last condition, and a Logic other than 0 or 1 adds none,
                // which would make two tokens touch.
                if (i != comCdtModelList.Count)
                {
                    // logic
                    if (cdtModel.Logic == 0)
                    {
                        expressStr += "&";// and
                    }
                    else if (cdtModel.Logic == 1)
                    {
                        expressStr += "|";// or
                    }
                }
                i++;
            }
            return expressStr;
        }
       
        /// <summary>
        /// Compares one field of the row with the condition's Value and appends a single "1" or "0"
        /// to the expression.
        /// </summary>
        private void CompareConditionAndValue(Context ctx, WarnRuleParseInfo warnRuleParseInfo, ref string expressStr, RegularConditionModel cdtModel)
        {
            string fieldName = cdtModel.FieldName;
            object fieldValue = GetFieldRealValue(ctx, warnRuleParseInfo, cdtModel);
            double modelValue = 0;
            double dfieldValue = 0;
            // 模型值转Double，值转Double ，介于二者之间的比较才有效
            bool isDouble = double.TryParse(cdtModel.Value, out modelValue);
            // Ordered comparisons need both sides to parse as doubles; otherwise they stay false.
            // For example, a field value "12.5" against a model value "10" under a greater-than
            // code gives 12.5 > 10, so "1" is appended.
            bool isFieldDouble = double.TryParse(ObjectUtils.GetString(fieldValue), out dfieldValue);
            bool result = false;
            Logger.Info("BAS", string.Format("规则条件比较-字段值value：{0}，模型值：{1}，dfieldValue：{2}，dmodelValue：{3}，比较符：{4}", fieldValue, cdtModel.Value, dfieldValue, modelValue, cdtModel.Compare));
            switch (cdtModel.Compare)
            {
                case "67":// =
                case "76":// ==
                    // Equality and inequality compare text, not numbers, and are case-sensitive:
                    // "10" and "10.0" are not equal here.
                    result = ObjectUtils.GetString(fieldValue).Equals(cdtModel.Value);
                    break;
                case "83":// !=
                case "70":// <>
                    result = !ObjectUtils.GetString(fieldValue).Equals(cdtModel.Value);
                    break;
                case "72":// >
                case "21":// >
                    if (isDouble && isFieldDouble)
                    {                 
                        result = dfieldValue > modelValue;
                    }                    
                    break;
                case "42":// >=
                case "65":// >=
                    if (isDouble && isFieldDouble)
                    {
                        result = dfieldValue >= modelValue;
                    }
                    break;
                case "44":// <
                case "36":// <
                    if (isDouble && isFieldDouble)
                    {
                        result = dfieldValue < modelValue;
                    }
                    break;
                case "56":// <=
                case "19":// <=
                    if (isDouble && isFieldDouble)
                    {
                        result = dfieldValue <= modelValue;
                    }
                    break;
                case "100":// 为空
                    // Null, empty and whitespace-only field values all count as empty.
                    result = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(fieldValue));
                    break;
                case "52":// 不为空
                    result = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(fieldValue));
                    break;
                case "17":// 包括
                    // Contains is an ordinal substring test on the text form of the field value.
                    result = ObjectUtils.GetString(fieldValue).Contains(cdtModel.Value);
                    break;
                case "34":// 不包括
                    result = !ObjectUtils.GetString(fieldValue).Contains(cdtModel.Value);
                    break;
                // An unknown compare code leaves the result false, so the condition adds "0".
                default:
                    break;
            }
            
            this.OutExpressStrOneOrZero(result, ref expressStr);
        }       
        /// <summary>
        /// Shared by both comparison methods; the token is appended after any left bracket and
        /// before any right bracket already placed by the caller.
        /// </summary>
        private void OutExpressStrOneOrZero(bool isSatisfy, ref string expressStr)
        {
            // 满足记为1，不满足为0
            if (isSatisfy)
            {
                expressStr += "1";
            }
            else
            {
                expressStr += "0";
            }
        }
        /// <summary>
        /// Turns a 0/1 expression into a bool; only a JScript result whose text is exactly "1"
        /// counts as true, and everything else, including errors, gives false.
        /// </summary>
        private bool CalculateExpressStr(string expressStr)
        {
            bool result = false;
            try
            {
            // 仅允许由0、1、逻辑运算符和括号组成的表达式
            if (expressStr == null || expressStr.Any(ch => !char.IsWhiteSpace(ch) && "01&|!()".IndexOf(ch) < 0))
            {
                // Rejects any character outside 0, 1, &, |, !, brackets and whitespace before the
                // string reaches the JScript evaluator.
                Logger.Info("BAS", string.Format("CalculateExpressStr表达式包含非法字符，expressStr： {0}", expressStr));
                return result;
            }
            // A new engine is created for every evaluation, so no state is shared between calls.
            VsaEngine engine = VsaEngine.CreateEngine();
            object retObj = Microsoft.JScript.Eval.JScriptEvaluate(expressStr, engine);
            // JScript & and | on 0 and 1 give the number 0 or 1, so "(1|0)&1" evaluates to 1 and
            // the rule's target conditions hold.
            if (retObj != null && ObjectUtils.GetString(retObj).Equals("1"))
            {
                result = true;
            }
            }
            catch (Exception ex)
            {
                Logger.Error("BAS", string.Format("CalculateExpressStr计算表达式异常，expressStr： {0}", expressStr), ex);
            }
            return result;
        }


        /// <summary>
        /// An empty target list returns false, the opposite of the common check, which is what
        /// makes the two modes in SatisfyOneOfCondition and SatisfyComAndTarCondition behave
        /// differently.
        /// </summary>
        public bool CheckRegularTarCondition(Context ctx, List<RegularConditionModel> tarCdtModelList, WarnRuleParseInfo warnRuleParseInfo)
        {
            if(tarCdtModelList == null || tarCdtModelList.Count == 0)
            {
                return false;
            }
            bool satisFy = false;
            string tarExpresStr = CreateTarCdtExpressStr(ctx, tarCdtModelList, warnRuleParseInfo);
            Logger.Info("BAS", string.Format("指标条件解析-表达式串：'{0}'", tarExpresStr));
            satisFy = CalculateExpressStr(tarExpresStr);
            return satisFy;
        }
        /// <summary>
        /// Concatenates, per condition, its Left text, a 0 or 1 token and its Right text, then
        /// &amp; or | by its Logic. For three conditions with Left "(" on the first, Logic 1, Right
        /// ")" on the second, Logic 0, and results 1, 0, 1, the string is "(1|0)&amp;1".
        /// </summary>
        private string CreateTarCdtExpressStr(Context ctx, List<RegularConditionModel> tarCdtModelList, WarnRuleParseInfo warnRuleParseInfo)
        {
            // 语法全转换为 '&' '|' !
            int i = 1;
            string expressStr = string.Empty;
            foreach (RegularConditionModel cdtModel in tarCdtModelList)
            {
                if (!ObjectUtils.IsNullOrEmpty(cdtModel.Left))
                {
                    expressStr += cdtModel.Left;
                }
                // 每个条件替换为比较值（0or1）
                this.CompareTarConditionAndValue(ctx, ref expressStr, cdtModel, warnRuleParseInfo);
                if (!ObjectUtils.IsNullOrEmpty(cdtModel.Right))
                {
                    expressStr += cdtModel.Right;
                }
                // Nothing is appended after the last condition, and a Logic outside 0 and 1
                // appends nothing.
                if (i != tarCdtModelList.Count)
                {
                    // logic
                    if (cdtModel.Logic == 0)
                    {
                        expressStr += "&";// and
                    }
                    else if (cdtModel.Logic == 1)
                    {
                        expressStr += "|";// or
                    }
                }
                i++;
            }
            return expressStr;
        }

        /// <summary>
        /// Same comparison rules as CompareConditionAndValue, but the left side is the target value
        /// fetched for the row's dimension, not a field of the row.
        /// </summary>
        private void CompareTarConditionAndValue(Context ctx, ref string expressStr, RegularConditionModel cdtModel, WarnRuleParseInfo warnRuleParseInfo)
        {
            object tarValue;
            object dimenValue = null;
            // dimenValue is passed by reference only so that it can be written to the log below.
            tarValue = GetTarValue(ctx, cdtModel, warnRuleParseInfo, ref dimenValue);

            double modelValue = 0;
            double dtarValue = 0;
            // 模型值转Double，值转Double ，介于二者之间的比较才有效
            bool isDouble = double.TryParse(cdtModel.Value, out modelValue);
            // Ordered comparisons need both the target value and the model value to parse as
            // doubles, otherwise they stay false.
            bool isTarDouble = double.TryParse(ObjectUtils.GetString(tarValue), out dtarValue);
            bool result = false;
            Logger.Info("BAS", string.Format("规则条件比较-指标维度字段值：{0}，指标值tarValue：{1}，模型值cdtModel.Value：{2}，dtarValue：{3}，dmodelValue：{4}，比较符：{5}", ObjectUtils.GetString(dimenValue), ObjectUtils.GetString(tarValue), cdtModel.Value, dtarValue, modelValue,  cdtModel.Compare));
            switch (cdtModel.Compare)
            {
                case "67":// =
                case "76":// ==
                    // Equality compares the text of the target value with the model value, so "5"
                    // and "5.00" differ.
                    result = ObjectUtils.GetString(tarValue).Equals(cdtModel.Value);
                    break;
                case "83":// !=
                case "70":// <>
                    result = !ObjectUtils.GetString(tarValue).Equals(cdtModel.Value);
                    break;
                case "72":// >
                case "21":// >
                    if (isDouble && isTarDouble)
                    {
                        result = dtarValue > modelValue;
                    }                    
                    break;
                case "42":// >=
                case "65":// >=
                    if (isDouble && isTarDouble)
                    {
                        result = dtarValue >= modelValue;
                    }
                    break;
                case "44":// <
                case "36":// <
                    if (isDouble && isTarDouble)
                    {
                        result = dtarValue < modelValue;
                    }
                    break;
                case "56":// <=
                case "19":// <=
                    if (isDouble && isTarDouble)
                    {
                        result = dtarValue <= modelValue;
                    }
                    break;
                case "100":// 为空
                    result = ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(tarValue));
                    break;
                case "52":// 不为空
                    result = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(tarValue));
                    break;
                case "17":// 包括
                    result = ObjectUtils.GetString(tarValue).Contains(cdtModel.Value);
                    break;
                case "34":// 不包括
                    result = !ObjectUtils.GetString(tarValue).Contains(cdtModel.Value);
                    break;
                // Unknown compare codes leave the result false, so the condition adds "0".
                default:
                    break;
            }
            this.OutExpressStrOneOrZero(result, ref expressStr);
        }
        /// <summary>
        /// A FieldName such as "FCreator.FName" names a field and a property of it; only the first
        /// two dot-separated parts are used.
        /// </summary>
        public object GetFieldRealValue(Context ctx, WarnRuleParseInfo warnRuleParseInfo, RegularConditionModel cdtModel)
        {
            object value = null;

            string firstField = string.Empty;
            string secondField = string.Empty;

            if (cdtModel.FieldName.Contains("."))
            {
                string[] fields = cdtModel.FieldName.Split('.');
                firstField = ObjectUtils.IsNullOrEmpty(fields[0]) ? "" : fields[0];
                secondField = ObjectUtils.IsNullOrEmpty(fields[1]) ? "" : fields[1];
            }
            else
            {
                firstField = cdtModel.FieldName;
            }

            // The raw warning data value is the default; it is kept unless the field type below
            // replaces it. TryGetValue leaves null if the key is missing.
            warnRuleParseInfo.WarnData.TryGetValue(firstField, out value);
            BusinessInfo businessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ctx, warnRuleParseInfo.ObjectTypeId);
            // The field is looked up in the metadata of the warned object's form; the value is
            // then read from the row object held in WarnData.Row.
            Field realField = businessInfo.GetRealField(firstField);
            DynamicObject dyObj = warnRuleParseInfo.WarnData.Row as DynamicObject;
            // 取得字段真实值
            object fieldValue = realField.GetFieldValue(dyObj);
            // The type-specific value, when there is one, replaces the raw warning data value.
            value = this.GetRealValueByFieldType(value, secondField, realField, fieldValue);
            return value;
        }
        /// <summary>
        /// For bill type fields the Id of the referenced object is used; for base data fields the
        /// Name is used only when the property is "FName" (case-insensitive). All other cases keep
        /// realValue.
        /// </summary>
        private object GetRealValueByFieldType(object realValue, string fieldProperty, Field realField, object fieldValue)
        {
            // 数据类型为单据类型，取Id
            if (realField is BillTypeField)
            {
                // If the bill type value is not a DynamicObject, the raw warning data value is
                // kept.
                if (fieldValue is DynamicObject)
                {
                    realValue = ObjectUtils.GetString((fieldValue as DynamicObject)["Id"]);
                }
            }
            // 数据类型为基础资料，取Name   字段名如：FCreatorName，FCreatorNumber
            else if (realField is BaseDataField)
            {
                if (StringUtils.EqualsIgnoreCase(fieldProperty, "FName"))
                {
                    realValue = ObjectUtils.GetString((fieldValue as DynamicObject)["Name"]);
                }
            }
            return realValue;
        }
        // 设置了普通条件的，检查查询出的数据中是否存在满足普通条件的数据，若存在，返回True
        private bool CheckIsExistDataSatisfyComCdt(Context ctx, BusinessInfo businessInfo, string filter, object pk)
        {
            // Builds "pk = value" for the row, adds the stored filter with AND, and asks whether
            // the query selecting only the primary key returns any row.
            string pkFieldName = string.Empty;
            Form form = businessInfo.GetForm();
            pkFieldName = form.PkFieldName;
            // Numeric keys are placed into the SQL text as they are.
            string whereCdtStr = string.Format(" {0} = {1} ", pkFieldName, pk);
            if (form.PkFieldType == EnumPkFieldType.String)
            {
                // String keys are quoted and single quotes doubled, so a key O'Neil becomes
                // 'O''Neil'.
                whereCdtStr = string.Format(" {0} = '{1}' ", pkFieldName, ObjectUtils.GetString(pk).Replace("'", "''"));// 字符型主键
            }
            // The stored filter is added after the key condition with AND.
            whereCdtStr = StringUtils.JoinFilterString(whereCdtStr, filter, "AND");
            QueryInfo queryInfo = new QueryInfo(businessInfo);
            SqlBuilderParameter parameter = new SqlBuilderParameter
            {
                SelectedFieldKeys = new List<string>()
                {
                    pkFieldName
                },
                FilterClauseWihtKey = whereCdtStr,
            };
            // Builds the SQL from the form's query metadata, so field keys in the filter are
            // turned into columns of the form's tables.
            ListSqlBuilderDT subObj = new ListSqlBuilderDT(ctx, queryInfo, parameter, "");
            string sql = subObj.BuildSqlForQuery();
            Logger.Debug("RTWARN", string.Format("预警方案规则普通过滤条件SQL：{0}", sql));
            DynamicObjectCollection rFilterResult = DBUtils.ExecuteDynamicObject(ctx, sql, subObj.DynamicObjectType, null, CommandType.Text, new SqlParam[0]);
            // A null or empty result means the row does not pass the filter.
            return rFilterResult != null && rFilterResult.Count > 0;
        }

        /// <summary>
        /// Reads the target value for the row and writes the dimension value used for the lookup
        /// into dimenValue.
        /// </summary>
        private object GetTarValue(Context ctx, RegularConditionModel cdtModel, WarnRuleParseInfo warnRuleParseInfo, ref object dimenValue)
        {
            object tarValue;
            string fieldName = cdtModel.FieldName;
            Logger.Info("BAS", string.Format("指标条件FieldName：{0}", fieldName));
            // A target FieldName is four parts joined by '-': target id, dimension id, target use
            // object id and target use field id; with any other count the model stays empty.
            string[] strs = fieldName.Split('-');
            TargetUseObjectModel targetUseObjectInfo = new TargetUseObjectModel();
            if (strs.Length == 4)
            {
                targetUseObjectInfo.TargetId = strs[0];
                targetUseObjectInfo.DimenId = strs[1];
                targetUseObjectInfo.TargetUseObjectId = strs[2];
                targetUseObjectInfo.TargetUseFieldId = strs[3];
            }
            BusinessInfo businessInfo = WarnParserHelper.GetFormMetadataBusinessInfo(ctx, warnRuleParseInfo.ObjectTypeId);

            // The fourth part names the row field that holds the dimension, such as a base data
            // reference.
            Field realField = businessInfo.GetRealField(targetUseObjectInfo.TargetUseFieldId);
            DynamicObject dyObj = warnRuleParseInfo.WarnData.Row as DynamicObject;
            if (realField != null)
            {
                dimenValue = realField.GetFieldValue(dyObj);
            }
            // A reference value is replaced by its Id, so the target service is queried with the
            // id of the referenced object; a missing field leaves the dimension null.
            if (dimenValue != null && dimenValue is DynamicObject)
            {
                dimenValue = (dimenValue as DynamicObject)["Id"];
            }
            // 取得字段真实值
            TargetValue targetValue = ServiceFactory.GetService<ITargetService>(ctx).GetTargetValue(ctx, targetUseObjectInfo, ObjectUtils.GetString(dimenValue));
            // FValue of the looked-up target is the value compared with the condition.
            tarValue = targetValue.FValue;

            return tarValue;
        }
        #endregion
    }
}
