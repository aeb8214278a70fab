/*
 * Finds the tax rate or tax mix that applies to a business case. GetResult(ctx, param) loads tax
 * rule records through the view service cache, filtered on document and forbid status.
 * ConvertToTaxRule turns each record into a TaxRule, reading its dates, use org, tax type, result
 * source and condition values from its entry rows. The three-argument GetResult then filters the
 * rules by org, the current system time and tax type, and ranks the survivors with ConditionCalc.
 * It breaks ties by the latest start date and loads the default value either from the chosen
 * rule's own default id or, through GetTaxRateFromType, from the tax rate held on a material,
 * supplier, customer or expense record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Web;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Globalization.Tax;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Contracts.Globalization.Tax;

namespace Kingdee.BOS.App.Core.Globalization.Tax
{
    /// <summary>
    /// 获取适用的税率服务。
    /// </summary>
    public class TaxService : ITaxService
    {
        /// <summary>
        /// Returns an empty list rather than null when the cache lookup yields null or no rows, so
        /// callers can iterate without checks; each returned row is converted on its own by
        /// ConvertToTaxRule.
        /// </summary>
        public List<TaxRule> Load(Context ctx, OQLFilter filter)
        {
            var viewService = ServiceFactory.GetViewService(ctx);
            var objs = viewService.LoadFromCache(ctx, "BD_TAXRULE", null, filter);
            if (objs != null && objs.Length > 0)
            {
                return objs.Select(p => ConvertToTaxRule(p)).ToList();
            }

            return new List<TaxRule>();
        }
        /// <summary>
        /// 根据相应的条件参数获取符合条件的税率
        /// </summary>
        /// <param name="ctx">上下文，根据此上下文进行过滤非当前账套的信息</param>
        /// <param name="param">条件参数,</param>
        /// <returns>如果未找到符合条件的税率，则返回值的IsFind属性为false</returns>
        public TaxRuleResult GetResult(Context ctx, TaxRuleConditionParam param)
        {
            var filter = OQLFilter.CreateHeadEntityFilter("FDOCUMENTSTATUS='C'  and FFORBIDSTATUS='A'");
            // The filtered list goes to the overload below, which does all matching; callers
            // holding a prebuilt rule list can call that overload directly and skip this load.
            var taxRulesList = Load(ctx, filter);
            return GetResult(ctx, param, taxRulesList);
        }

        /// <summary>
        /// 根据相应的条件参数获取符合条件的税率
        /// </summary>
        /// <param name="ctx">上下文，根据此上下文进行过滤非当前账套的信息</param>
        /// <param name="taxRulesList">规则信息列表</param>
        /// <param name="param">条件参数,</param>
        /// <returns>如果未找到符合条件的税率，则返回值的IsFind属性为false</returns>
        public TaxRuleResult GetResult(Context ctx, TaxRuleConditionParam param, List<TaxRule> taxRulesList)
        {
            //根据基础资料设置主机构隔离判断是否需要过滤主业务组织
            var baseDataType =  ServiceFactory.GetService<IOrganizationService>(ctx).GetBaseDataType(ctx, "BD_TAXRULE");
            // When the base data type for tax rules is 1, the org test below is skipped and rules
            // of every use org stay candidates; any other value requires UseOrg to equal
            // param.MainBusinessOrg.
            bool isNotIsolationOrg = baseDataType == 1;
            // The time comes from the system time service for this context and is read once, so
            // every rule is compared against the same instant.
            var dtNow = ServiceHelper.GetService<ITimeService>().GetSystemDateTime(ctx);
            var results = taxRulesList.Where(p =>
            {
                if (isNotIsolationOrg || p.UseOrg == param.MainBusinessOrg)
                {
                    // Both bounds are inclusive. A rule stored without a start date gets
                    // DateTime.MinValue and one without an end date gets DateTime.MaxValue from
                    // ConvertToTaxRule, so a missing end date leaves the range open.
                    if (dtNow >= p.StartDate && dtNow <= p.EndDate)
                    {
                        // A rule inside its date range still drops out unless its TaxType, set in
                        // ConvertToTaxRule from DEFAULTISTAXMIX, equals the requested one.
                        return param.TaxType == p.TaxType;
                    }
                }
                return false;
            }).ToList();
            // The result starts as not found with null TaxMixIds and stays that way unless a rule
            // is chosen below.
            var returnValue = new TaxRuleResult();
            returnValue.IsFind = false;
            returnValue.TaxMixIds = null;
            ConditionCalc maxPriorityCalc = null;
            List<TaxRule> matchedRules = null;

            // A lower PriorityValue wins: a rule replaces the current best when the best's value
            // is greater, and joins matchedRules on a tie. Rules whose business type does not
            // match, or whose priority is -1, are ignored. Example: priorities 3, 1, 1 leave
            // matchedRules holding the two rules with priority 1.
            foreach (TaxRule rule in results)
            {
                //计算优先级
                ConditionCalc calc = new ConditionCalc(rule, param);

                //业务类型匹配，计算优先级
                if (calc.MatchBusinessType && calc.PriorityValue != -1)
                {
                    // The first qualifying rule always becomes the best and starts a fresh list,
                    // and a strictly smaller value later throws away the rules tied before it.
                    if (maxPriorityCalc == null || maxPriorityCalc.PriorityValue > calc.PriorityValue)
                    {
                        maxPriorityCalc = calc;
                        matchedRules = new List<TaxRule>() { rule };
                    }
                    else if (maxPriorityCalc.PriorityValue == calc.PriorityValue)
                    {//计算优先级相同的情况
                        matchedRules.Add(rule);
                    }
                }
            }

            if (!matchedRules.IsEmpty())
            {//存在多个满足条件的规则时，选择开始时间最大的规则
                // Starting from the last rule in the list, any rule with a strictly later start
                // date takes its place, so among equal start dates the last one added is kept.
                // Example: start dates at day 5, 9 and 9 pick the third rule.
                TaxRule last = matchedRules.Last();
                foreach (TaxRule item in matchedRules)
                {
                    if (item.StartDate > last.StartDate)
                    {
                        last = item;
                    }
                }
                // DefaultMixId, TaxMixIds and ResultFromType are copied from the chosen rule;
                // DefaultValue is filled in the step below.
                returnValue.DefaultMixId = last.DefaultTaxMixId;
                returnValue.IsFind = true;
                returnValue.TaxMixIds = last.TaxMixIds;
                returnValue.ResultFromType = last.ResultFromType;
                
            }
            if (returnValue.IsFind)
            {
                // For any source other than the rule itself, DefaultValue is the tax rate read
                // from the material, supplier, customer or expense that param names, and it is
                // null when that record carries none.
                if (returnValue.ResultFromType != ResultFromType.rule)
                {
                    returnValue.DefaultValue = GetTaxRateFromType(ctx, returnValue.ResultFromType,param);
                }
                else
                {
                    // For a rule-sourced result the default id refers to a tax rate record keyed
                    // by FID or to a tax mix keyed by FTAXMIXID, depending on the requested tax
                    // type.
                    var formId = param.TaxType == TaxType.TaxRate ? "BD_TaxRate" : "BD_TAXMIX";
                    var keyName = param.TaxType == TaxType.TaxRate ? "FID" : "FTAXMIXID";
                    long defaultMixId;
                    // If DefaultMixId does not parse as a number, defaultMixId stays 0 and the
                    // filter becomes the key compared with 0.
                    long.TryParse(returnValue.DefaultMixId, out defaultMixId);
                    var where = string.Format("{0}={1}", keyName, defaultMixId);
                    var viewService = ServiceFactory.GetViewService(ctx);
                    // FirstOrDefault yields null when the cache has no matching row, so IsFind can
                    // be true while DefaultValue is null.
                    returnValue.DefaultValue = viewService.LoadFromCache(ctx, formId, null, OQLFilter.CreateHeadEntityFilter(where)).FirstOrDefault();
                }
                
            }
            return returnValue;
        }

        /// <summary>
        /// Loads the record that param names for the given result type and reads its tax rate id,
        /// whose field differs per source. For material and supplier it comes from the first
        /// material base or supplier finance entry row, and for customer and expense from a header
        /// field. Material and expense both take their id from param.Material, while supplier and
        /// customer both use param.SupplierOrCustomer. A null or "0" id, or any other result type,
        /// skips the lookup.
        /// </summary>
        private DynamicObject GetTaxRateFromType(Context ctx,ResultFromType resultFromType,TaxRuleConditionParam param)
        {
            DynamicObject dy = null;
            object taxRateId = null;
            var viewService = ServiceFactory.GetViewService(ctx);

            switch (resultFromType)
            {
                case ResultFromType.material:
                    if (param.Material != null && param.Material != "0")
                    {
                        dy = viewService.LoadSingle(ctx, param.Material, GetFormMetaData(ctx, "BD_MATERIAL").BusinessInfo);
                        DynamicObjectCollection materialBases = dy["MaterialBase"] as DynamicObjectCollection;
                        taxRateId = materialBases[0]["TaxRateId_Id"];
                    }
                    break;
                case ResultFromType.supplier:
                    if (param.SupplierOrCustomer != null && param.SupplierOrCustomer != "0")
                    {
                        dy = viewService.LoadSingle(ctx, param.SupplierOrCustomer, GetFormMetaData(ctx, "BD_Supplier").BusinessInfo);
                        DynamicObjectCollection supplierFinances = dy["SupplierFinance"] as DynamicObjectCollection;

                        taxRateId = supplierFinances[0]["TaxRateId_Id"];
                    }
                    break;
                case ResultFromType.customer:
                    if (param.SupplierOrCustomer != null && param.SupplierOrCustomer != "0")
                    {
                        dy = viewService.LoadSingle(ctx, param.SupplierOrCustomer, GetFormMetaData(ctx, "BD_Customer").BusinessInfo);
                        taxRateId = dy["TaxRate_Id"];
                    }
                    break;
                case ResultFromType.expense:
                    if (param.Material != null && param.Material != "0")
                    {
                        dy = viewService.LoadSingle(ctx, param.Material, GetFormMetaData(ctx, "BD_Expense").BusinessInfo);
                        taxRateId = dy["RATE_Id"];
                    }
                    break;
                default:
                    break;
            }
            // The tax rate record is loaded only for a non-null id other than "0"; otherwise the
            // method returns null.
            if (taxRateId != null && taxRateId.ToString() != "0")
            {
                return viewService.LoadSingle(ctx, taxRateId, GetFormMetaData(ctx, "BD_TaxRate").BusinessInfo);
            }
            return null;
        }

        /// <summary>
        /// 获取元数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formid">formid</param>
        /// <returns>元数据</returns>
        public FormMetadata GetFormMetaData(Context ctx, string formid)
        {
            // The metadata service result is cast with as, so the method returns null when the
            // loaded object is not a FormMetadata.
            return ServiceFactory.GetMetaDataService(ctx).Load(ctx, formid, true) as FormMetadata;
        }

        /// <summary>
        /// 转化为TaxRule类型
        /// </summary>
        public TaxRule ConvertToTaxRule(DynamicObject obj)
        {
            // Id, DefaultTaxMixId and UseOrgId_Id are read with ToString and int.Parse without
            // checks, so these fields must be present and UseOrgId_Id must hold an integer.
            var returnValue = new TaxRule();
            returnValue.Id = obj["Id"].ToString();//规则单的内码ID
            returnValue.DefaultTaxMixId = obj["DEFAULTTAXMIXID_Id"].ToString();
            returnValue.StartDate = obj["StartDate"] == null ?
                DateTime.MinValue : (DateTime)(obj["StartDate"]);//生效日期
            returnValue.EndDate = obj["EndDate"] == null ?
                DateTime.MaxValue : (DateTime)(obj["EndDate"]);//失效日期
            returnValue.UseOrg = int.Parse(obj["UseOrgId_Id"].ToString());
            // Any DEFAULTISTAXMIX value other than BD_TaxRate, compared ignoring case, becomes
            // TaxMex.
            returnValue.TaxType = (obj["DEFAULTISTAXMIX"].ToString().Equals("BD_TaxRate", StringComparison.OrdinalIgnoreCase)) ? TaxType.TaxRate : TaxType.TaxMex;
            int resultFromType;
            // ResultFromType is set only when the column exists, is not null and parses as an
            // integer; otherwise the TaxRule keeps its own default.
            if (obj.DynamicObjectType.Properties.ContainsKey("RESULTFROMTYPE") && obj["RESULTFROMTYPE"] != null && int.TryParse(obj["RESULTFROMTYPE"].ToString(), out resultFromType))
            {
                returnValue.ResultFromType = (ResultFromType)resultFromType;
            }
            // TaxMixIds stays unset when the object type has no tax mix entry. When the entry
            // exists, the list gets one id per row and may stay empty.
            if (obj.DynamicObjectType.Properties.ContainsKey("BD_TAXRULETAXMIX"))
            {
                returnValue.TaxMixIds = new List<string>();
                //税组
                DynamicObjectCollection taxMixes = (DynamicObjectCollection)obj["BD_TAXRULETAXMIX"];
                foreach (DynamicObject item in taxMixes)
                {
                    returnValue.TaxMixIds.Add(item["TaxMixID_Id"].ToString());
                }
            }
            if (obj.DynamicObjectType.Properties.ContainsKey("BD_TAXRULECONDITION"))
            {
                returnValue.TaxRuleCondition = new TaxRuleCondition();
                DynamicObjectCollection conditionValues = (DynamicObjectCollection)obj["BD_TAXRULECONDITION"];
                //根据条件中的number字段判断取哪个值
                DynamicObject retBusinessType = null;
                DynamicObject retProductType = null;
                DynamicObject retTransactionType = null;

                // Each condition row is classified by the number of its Determinants reference,
                // read from FNumber when that property exists and from Number otherwise. Rows with
                // no reference, no number or an unrecognized number are skipped. When two rows
                // share a number, the later row wins.
                foreach (DynamicObject rule in conditionValues)
                {
                    var dynObj = rule["Determinants"] as DynamicObject;
                    if (dynObj != null)
                    {
                        var filed = "Number";
                        if (dynObj.DynamicObjectType.Properties.ContainsKey("FNumber"))
                        {
                            filed = "FNumber";
                        }
                        var fieldValue = dynObj[filed];
                        if (fieldValue == null)
                        {
                            continue;
                        }
                        switch (fieldValue.ToString())
                        {
                            case "JDXYSFL01_SYS":
                                retBusinessType = rule;
                                break;
                            case "JDXYSFL03_SYS":
                                retProductType = rule;
                                break;
                            case "JDXYSFL04_SYS":
                                retTransactionType = rule;
                                break;
                        }
                    }
                }
                // Each setter returns without change when no row of its kind was found, leaving
                // that condition at the default of a new TaxRuleCondition.
                SetTaxRuleBusinessType(returnValue, retBusinessType);
                SetTaxRuleProductType(returnValue, retProductType);
                SetTaxRuleTransactionType(returnValue, retTransactionType);
            }
            return returnValue;
        }

        /// <summary>
        /// 设置条件业务类型
        /// </summary>
        private void SetTaxRuleBusinessType(TaxRule rule, DynamicObject retBusinessType)
        {
            if (retBusinessType == null)
            {
                return;
            }
            // BusinessType is None when the row has no DeterminantsName reference or that
            // reference has no number. Number JDXYS01_SYS maps to PurchaseBySales and any other
            // number to Sales.
            if (retBusinessType["DeterminantsName"] == null)
            {
                rule.TaxRuleCondition.BusinessType = BusinessType.None;
            }
            else
            {
                object numberValue = GetNumberValue(retBusinessType);
                if (numberValue == null)
                {
                    rule.TaxRuleCondition.BusinessType = BusinessType.None;
                }
                else 
                {
                    rule.TaxRuleCondition.BusinessType = (numberValue.ToString() == "JDXYS01_SYS") ? BusinessType.PurchaseBySales : BusinessType.Sales;
                }
                
            }
            // The operator comes from Operators only when that property exists and parses as an
            // integer, otherwise it is None; the value is the VALUERANGEKEY text, or null when
            // that field is empty.
            int o;
            rule.TaxRuleCondition.BusinessTypeOperator = (retBusinessType.DynamicObjectType.Properties.ContainsKey("Operators") && retBusinessType["Operators"] != null && int.TryParse(retBusinessType["Operators"].ToString(), out o)) ? (Operator)o : Operator.None;
            rule.TaxRuleCondition.BusinessTypeValue = (retBusinessType["VALUERANGEKEY"] == null) ? null : (retBusinessType["VALUERANGEKEY"].ToString());

        }

     
        /// <summary>
        /// 设置条件产品类型
        /// </summary>
        private void SetTaxRuleProductType(TaxRule rule, DynamicObject retProductType)
        {
            if (retProductType == null)
            {
                return;
            }
            // ProductType follows the same null rules as the business type. Number JDXYS10_SYS
            // maps to Material and any other number to Expense.
            if (retProductType["DeterminantsName"] == null)
            {
                rule.TaxRuleCondition.ProductType = ProductType.None;
            }
            else
            {
                object numberValue = GetNumberValue(retProductType);
                if (numberValue == null)
                {
                    rule.TaxRuleCondition.ProductType = ProductType.None;
                }
                else
                {
                    rule.TaxRuleCondition.ProductType = (numberValue.ToString() == "JDXYS10_SYS") ? ProductType.Material : ProductType.Expense;
                }

            }
            // The operator and value follow the same rules as for the business type condition.
            int o;
            rule.TaxRuleCondition.ProductTypeOperator = (retProductType.DynamicObjectType.Properties.ContainsKey("Operators") && retProductType["Operators"] != null && int.TryParse(retProductType["Operators"].ToString(), out o)) ? (Operator)o : Operator.None;
            rule.TaxRuleCondition.ProductTypeValue = (retProductType["VALUERANGEKEY"] == null) ? null : (retProductType["VALUERANGEKEY"].ToString());

        }

        /// <summary>
        /// Reads the number of the row's DeterminantsName reference, preferring FNumber when that
        /// property exists, in the same way ConvertToTaxRule classifies rows. Callers check that
        /// DeterminantsName is not null first, because this method dereferences it directly.
        /// </summary>
        private object GetNumberValue(DynamicObject retTransactionType)
        {
            
            DynamicObject node1 = retTransactionType["DeterminantsName"] as DynamicObject;
            string numberFiledName = "Number";
            if (node1.DynamicObjectType.Properties.ContainsKey("FNumber"))
            {
                numberFiledName = "FNumber";
            }
            var numberValue = node1[numberFiledName];
            return numberValue;
        }

        /// <summary>
        /// 设置条件交易类型
        /// </summary>
        private void SetTaxRuleTransactionType(TaxRule rule, DynamicObject retTransactionType)
        {
            if (retTransactionType == null)
            {
                return;
            }
            if (retTransactionType["DeterminantsName"] == null)
            {
                rule.TaxRuleCondition.TransactionType = TransactionType.None;
            }
            else
            {
                object numberValue = GetNumberValue(retTransactionType);
                if (numberValue == null)
                {
                    rule.TaxRuleCondition.TransactionType = TransactionType.None;
                }
                else
                {
                    // Unlike the other two conditions, an unrecognized number here leaves
                    // TransactionType unchanged instead of falling back to a fixed value.
                    switch (numberValue.ToString())
                    {
                        case "JDXYS05_SYS":
                            rule.TaxRuleCondition.TransactionType = TransactionType.Domestic;
                            break;
                        case "JDXYS06_SYS":
                            rule.TaxRuleCondition.TransactionType = TransactionType.Import;
                            break;
                        case "JDXYS07_SYS":
                            rule.TaxRuleCondition.TransactionType = TransactionType.Export;
                            break;
                        case "JDXYS08_SYS":
                            rule.TaxRuleCondition.TransactionType = TransactionType.CrossBorder;
                            break;
                    }
                    
                }

            }
            // Operator parsing and value copying match the other two setters, with the value
            // stored in TransactionTypeTypeValue.
            int o;
            rule.TaxRuleCondition.TransactionTypeOperator = (retTransactionType.DynamicObjectType.Properties.ContainsKey("Operators") && retTransactionType["Operators"] != null && int.TryParse(retTransactionType["Operators"].ToString(), out o)) ? (Operator)o : Operator.None;
            rule.TaxRuleCondition.TransactionTypeTypeValue = (retTransactionType["VALUERANGEKEY"] == null) ? null : (retTransactionType["VALUERANGEKEY"].ToString());

        }
    }
}
