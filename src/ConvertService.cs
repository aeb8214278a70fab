/*
 * Runs document conversion (push and draw) and answers questions about conversion rules, unit
 * quantities, tracker data and package ownership. Push and Draw each build an OperateOption, store
 * a fresh ConvertOperationResult under a fixed key, copy the caller's custom parameters into the
 * same option, and hand the option to ConvertEngine. Afterwards they read that key back and attach
 * the converted entities to whatever object they find there. Most other members create a
 * ConvertMetaDataService, ConvertDataService or TrackerDataService for the given context and
 * forward the call. Unit conversions call a type in another assembly by reflection, and the
 * package checks query t_bos_installedpackage directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using DynamicObject = Kingdee.BOS.Orm.DataEntity.DynamicObject;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.DependencyRules;
using Kingdee.BOS.Core.Metadata.Expression.FuncDefine;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.App.Core.StateTracker;
using Kingdee.BOS.App.Core.AppBusinessService;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 带单服务
    /// </summary>
    public class ConvertService : IConvertService
    {
        /// <summary>
        /// Option variable key that carries the result object between this class and ConvertEngine.
        /// Push and Draw write it before the engine runs and read it again afterwards.
        /// </summary>
        private const string CST_OperationResultKey = "ConvertOperationResult";

        /// <summary>
        /// Resolves a rule from the source form, target form and rule key, then runs a normal push
        /// with a new option and permission validation left on.
        /// </summary>
        public ConvertOperationResult PushByRuleKey(Context ctx, PushByRuleKeyArgs pushByRuleKeyArgs)
        {
            #region 校验
            // Blank or whitespace-only ids are rejected here, before any metadata is loaded. The
            // parameter name is passed as the exception message. A null args object fails earlier,
            // on the first property read.
            if (string.IsNullOrWhiteSpace(pushByRuleKeyArgs.SourceFormId))
                throw new System.ArgumentNullException("SourceFormId");
            if (string.IsNullOrWhiteSpace(pushByRuleKeyArgs.TargetFormId))
                throw new System.ArgumentNullException("TargetFormId");
            if (string.IsNullOrWhiteSpace(pushByRuleKeyArgs.RuleKey))
                throw new System.ArgumentNullException("RuleKey");
            #endregion

            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            var convertRule = service.GetConvertRule(pushByRuleKeyArgs.SourceFormId, pushByRuleKeyArgs.TargetFormId, pushByRuleKeyArgs.RuleKey);
            // ConvertRule and SelectedRows go to both the constructor and the initializer, so both
            // paths end up with the same values.
            PushArgs args = new PushArgs(convertRule, pushByRuleKeyArgs.SelectedRows)
            {
                ConvertRule = convertRule,
                SelectedRows = pushByRuleKeyArgs.SelectedRows,
                TargetBillTypeId = pushByRuleKeyArgs.TargetBillTypeId,
                TargetOrgId = pushByRuleKeyArgs.TargetOrgId,
                CustomParams = pushByRuleKeyArgs.CustomParams,
            };
            return Push(ctx, args, null, true);
        }

        /// <summary>
        /// Converts the selected source rows into target entities. When the caller gives an option,
        /// that option is changed in place: the result key and every custom parameter are written
        /// into it, so the caller sees these values afterwards.
        /// </summary>
        public ConvertOperationResult Push(Context ctx, PushArgs serviceArgs, OperateOption option = null, bool validPermission = true)
        {
            OperateOption _option = option ?? OperateOption.Create();
            var validationResultList = new ConvertOperationResult();
            // The result object is placed in the option before the engine runs. The value returned
            // is whatever object sits under this key once the engine is done, not necessarily this
            // instance.
            _option.SetVariableValue(CST_OperationResultKey, validationResultList);

            if (serviceArgs.CustomParams != null)
            {
                // Custom parameters share one namespace with the result key. A custom key equal to
                // "ConvertOperationResult" would replace the seeded result object before
                // conversion starts.
                foreach (var param in serviceArgs.CustomParams)
                {
                    _option.SetVariableValue(param.Key, param.Value);
                }
            }
            if (!validPermission)
            {
                _option.SetVariableValue("ValidatePermission", true);
            }

            ConvertEngine convertEngine = new ConvertEngine(ctx);
            var result = convertEngine.OnCreating(serviceArgs, _option);


            // Reads the key back after the engine call. If nothing usable comes back (null), an
            // empty result is made so that the entity list can still be attached.
            _option.TryGetVariableValue(CST_OperationResultKey, out validationResultList);
            if (validationResultList == null)
            {
                validationResultList = new ConvertOperationResult();
            }
            List<ExtendedDataEntity> targetDataEntities = new List<ExtendedDataEntity>();
            int index = 0;
            // Only Kingdee DynamicObject items are kept, and the index counts kept items only. For
            // example, engine output [obj, other, obj] yields entities with indexes 0 and 1.
            foreach (var item in result)
            {
                if (item is DynamicObject)
                {
                    targetDataEntities.Add(new ExtendedDataEntity(item as DynamicObject, index, 1));
                    index++;
                }
            }
            // This assignment replaces any TargetDataEntities already on the result object with
            // the list built above.
            validationResultList.TargetDataEntities = targetDataEntities;
            return validationResultList;
        }

        /// <summary>
        /// Prepares a draw (selecting source data into an existing target). The option is always
        /// new here, and the result object seeded under the key is never read back: the engine's
        /// own return value is passed straight through.
        /// </summary>
        public ConvertBeforeDrawResult BeforeDraw(Context ctx, BeforeDrawArgs beforeDrawArgs)
        {
            OperateOption _option = OperateOption.Create();
            var operationResult = new ConvertOperationResult();
            _option.SetVariableValue(CST_OperationResultKey, operationResult);

            if (beforeDrawArgs.CustomParams != null)
            {
                foreach (var param in beforeDrawArgs.CustomParams)
                {
                    _option.SetVariableValue(param.Key, param.Value);
                }
            }
            ConvertEngine convertEngine = new ConvertEngine(ctx);

            var btresult = convertEngine.OnBeforeDraw(beforeDrawArgs, _option);
            return btresult;
        }

        /// <summary>
        /// Draws source data into a single target entity. The result is built with the same
        /// seed-and-read-back steps as Push, so a custom parameter named like the result key has
        /// the same effect here.
        /// </summary>
        public ConvertOperationResult Draw(Context ctx, DrawArgs drawArgs, OperateOption option = null)
        {
            OperateOption _option = option ?? OperateOption.Create();
            var operationResult = new ConvertOperationResult();
            _option.SetVariableValue(CST_OperationResultKey, operationResult);
            if (drawArgs.CustomParams != null)
            {
                foreach (var param in drawArgs.CustomParams)
                {
                    _option.SetVariableValue(param.Key, param.Value);
                }
            }
            ConvertEngine convertEngine = new ConvertEngine(ctx);
            var res = convertEngine.OnDrawing(drawArgs, _option);
            _option.TryGetVariableValue(CST_OperationResultKey, out operationResult);
            if (operationResult == null)
            {
                operationResult = new ConvertOperationResult();
            }
            // The engine returns one object, which is wrapped as the only target entity with both
            // index arguments set to 0, replacing any existing list.
            operationResult.TargetDataEntities = new ExtendedDataEntity[] { new ExtendedDataEntity(res, 0, 0) };
            return operationResult;
        }

        /// <summary>
        /// Passes straight through to StateTrackerHelper with the same arguments.
        /// </summary>
        public DynamicObject[] GetTrackerData(Context ctx, DynamicObject[] linkObjs, BillTrackerElement billTracker, string targetId)
        {
            return StateTrackerHelper.GetTrackerData(ctx, linkObjs, billTracker, targetId);
        }

        /// <summary>
        /// The three organisation queries below each create a new ConvertDataService for the
        /// context and return its answer unchanged.
        /// </summary>
        public long GetDefaultOrgId(Context ctx, ConvertRuleElement rule, ListSelectedRowCollection selectedRows)
        {
            ConvertDataService service = new ConvertDataService(ctx);
            return service.GetDefaultOrgId(rule, selectedRows);
        }

        public GetTargetOptionalOrgsResult GetTargetOptionalOrgs(Context ctx, GetTargetOptionalOrgsArgs args)
        {
            ConvertDataService service = new ConvertDataService(ctx);
            return service.GetTargetOptionalOrgs(args);
        }

        public bool IsOrgMapValueEmpty(Context ctx, ConvertRuleElement rule, ListSelectedRowCollection selectedRows)
        {
            ConvertDataService service = new ConvertDataService(ctx);
            return service.IsOrgMapValueEmpty(rule, selectedRows);
        }

        /// <summary>
        /// The metadata members from here to GetConvertFormIds each create a new
        /// ConvertMetaDataService per call, so no state carries over between calls.
        /// </summary>
        public List<ConvertRuleElement> GetConvertRules(Context ctx, string sourceFormID, string targetFormID)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetConvertRules(sourceFormID, targetFormID);
        }

        public List<ConvertBillElement> GetConvertBills(Context ctx, FormOperationEnum op, string formID, bool notIncludeInvisible = false)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetConvertBills(op, formID, notIncludeInvisible);
        }

        public GetConvertBusinessFlowsResult GetConvertBusinessFlows(Context ctx, GetConvertBusinessFlowsArgs serviceArgs)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetConvertBusinessFlows(serviceArgs);
        }

        /// <summary>
        /// Rule splitting is handled by the designer metadata service, not ConvertMetaDataService.
        /// A null flowId is passed on as it is.
        /// </summary>
        public void SplitConvertRule(Context ctx, string flowId = null)
        {
            Convertible.DesignerMetadataService.SplitConvertRuleService service = new Convertible.DesignerMetadataService.SplitConvertRuleService(ctx);
            service.SplitConvertRule(flowId);
        }

        public List<ConvertRulePath> GetAllPaths(Context ctx)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetAllPaths();
        }

        /// <summary>
        /// Shorthand that always requests the runtime form of the rule (runTime = true).
        /// </summary>
        public ConvertRuleMetaData GetConvertRule(Context ctx, string Id)
        {
            return GetConvertRule(ctx, Id, true);
        }

        public ConvertRuleMetaData GetConvertRule(Context ctx, string Id, bool runTime)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetConvertRule(Id, runTime);
        }

        public List<ConvertRuleMetaData> GetRulesByFormId(Context ctx, string sourceFormId, string targetFormId)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetRulesByFormId(sourceFormId, targetFormId);
        }

        public List<ConvertBillElement> GetTargetForms(Context ctx, string sourceFormId, bool notIncludeInvisible = true)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetTargetForms(sourceFormId, notIncludeInvisible);
        }

        public DynamicObjectCollection GetRules(Context ctx)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetRules();
        }

        /// <summary>
        /// The two SaveRules overloads differ only in whether an OperateOption is forwarded.
        /// </summary>
        public void SaveRules(Context ctx, List<ConvertRuleMetaData> rules, string[] oldIds, ISV isv)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            service.SaveRules(rules, oldIds, isv);
        }

        public void SaveRules(Context ctx, List<ConvertRuleMetaData> rules, string[] oldIds, ISV isv, OperateOption option)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            service.SaveRules(rules, oldIds, isv, option);
        }

        public void DeleteRules(Context ctx, string sourceFormId, string targetFormId)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            service.DeleteRules(sourceFormId, targetFormId);
        }

        /// <summary>
        /// Uses a static check on ConvertMetaDataService, so no service instance is created.
        /// </summary>
        public bool IsConvertRuleExist(Context ctx, string id)
        {
            return ConvertMetaDataService.IsConvertRuleExist(ctx, id);
        }

        public DynamicObjectCollection GetRuleDatas(Context ctx, string sourceFormId, string targetFormId)
        {
            var service = new ConvertMetaDataService(ctx);
            return service.GetConvertRuleDatas(sourceFormId, targetFormId);
        }

        /// <summary>
        /// Wraps the single id in a one-element array and uses the bulk delete.
        /// </summary>
        public void DeleteRule(Context ctx, string ruleId)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            service.DeleteRules(new string[] { ruleId });
        }

        public ConvertFrom[] GetConvertFormIds(Context ctx, FormOperationEnum op, string formId)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            return service.GetConvertFormIds(op, formId);
        }

        /// <summary>
        /// Answers whether the lookup table holds at least one row for the rule id. The id is bound
        /// as a parameter, never concatenated into the SQL.
        /// </summary>
        public bool IsExistConvertRuleID(Context ctx, string convertRuleId)
        {
            const string sqlExist = @"SELECT COUNT(FRULEID) AS TotalCount
                            FROM T_META_CONVERTLOOKUP
                            WHERE FRULEID=@FRULEID";
            SqlParam para = new SqlParam("@FRULEID", System.Data.DbType.AnsiString, convertRuleId);
            // ExecuteScalar is given 0, and the count is compared with >= 1, so any positive count
            // (duplicates included) returns true.
            int totalCount = Kingdee.BOS.App.Data.DBUtils.ExecuteScalar<int>(ctx, sqlExist, 0, para);
            return totalCount >= 1;
        }


        /// <summary>
        /// Maps link records to bill numbers. The table name comes from the first element only, so
        /// linkObjs must be non-empty and all elements are treated as pointing at the same table.
        /// Each element's SId is collected as a string.
        /// </summary>
        public DynamicObject[] GetBillNos(Context ctx, DynamicObject[] linkObjs)
        {
            string tableName = (string)linkObjs[0]["STableName"];
            var sIds = linkObjs.Select(t => t["SId"].ToString()).ToList();
            var serviceProvider = ServiceHelper.GetService<IBusinessFlowService>();
            // The table definition gives the form id and entity key. The form's metadata is then
            // loaded to find that entity and the form's bill-number field.
            TableDefine topEntry = serviceProvider.LoadTableDefine(ctx, tableName);
            var formId = topEntry.FormId;
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            BusinessInfo info = ((FormMetadata)reader.Load(formId)).BusinessInfo;
            Entity entity = info.GetEntity(topEntry.EntityKey);
            Field priKeyField = info.GetBillNoField();

            var service = ServiceHelper.GetService<IQueryService>();
            QueryBuilderParemeter para = new QueryBuilderParemeter();
            para.BusinessInfo = info;
            // A head entity is matched on the form's primary key, and any other entity on its
            // entry key. With no placeholders, string.Format just returns the joined text, e.g.
            // "FEntity" and "FEntryID" give "FEntity_FEntryID".
            bool isHead = false;
            if (entity is HeadEntity)
            {
                isHead = true;
            }
            List<SelectorItemInfo> selectFields = new List<SelectorItemInfo>();
            var pkFieldName = info.GetForm().PkFieldName;
            //存储的是分录id
            if (!isHead)
            {
                // FEntryId
                pkFieldName = string.Format(topEntry.EntityKey + "_" + entity.EntryPkFieldName);
            }
            // Duplicate ids are removed before the count and the parameter array are built, so
            // both agree. The varchar table type is the default and is swapped for the nvarchar
            // variant, with its matching argument, when the form's key type is String.
            string filterwithkey = StringUtils.GetSqlWithCardinality(sIds.Distinct().Count(), "@ExtFID", 1, true);
            SqlParam idsParam = new SqlParam("@ExtFID", KDDbType.udt_varchartable, sIds.Distinct().ToArray());
            if (info.GetForm().PkFieldType == EnumPkFieldType.String)
            {
                filterwithkey = StringUtils.GetSqlWithCardinality(sIds.Distinct().Count(), "@ExtFID", 2, true);
                idsParam = new SqlParam("@ExtFID", KDDbType.udt_nvarchartable, sIds.Distinct().ToArray());
            }
            // The key column is aliased FEntryId whether it is a head or an entry key, so each
            // returned row has FEntryId plus the bill-number field.
            selectFields.Add(new SelectorItemInfo(string.Format("{0} as FEntryId", pkFieldName)));
            selectFields.Add(new SelectorItemInfo(priKeyField.Key));

            para.SelectItems = selectFields;
            // The filter compares the chosen key column with the table-valued parameter. The
            // parameter must be added to SqlParams, or the placeholder in the filter would have no
            // value.
            para.FilterClauseWihtKey = string.Format("{0} in ({1})", pkFieldName, filterwithkey);
            para.SqlParams.Add(idsParam); // 明细时需待条件                
            DynamicObjectCollection dynamicObjects = service.GetDynamicObjectCollection(ctx, para);
            return dynamicObjects.ToArray();
        }

        #region 分布式改造-购公共关于单位内核函数调用时注册

        /// <summary>
        /// 值转换 来源-基本单位 目标-指定单位
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="materialId">物料Id</param>
        /// <param name="sourceUnitId">来源单位</param>
        /// <param name="destUnitId">目标单位</param>
        /// <param name="qty">数量</param>
        /// <returns></returns>
        public decimal GetUnitTransQty(Context ctx, long materialId, long sourceUnitId, long destUnitId, decimal qty)
        {
            //实例化采购物料的对应操作类
            string keyForConvertClass = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            // Resolves the unit conversion type by its assembly-qualified name. The method is
            // matched on the context's runtime type plus the exact parameter types. If no overload
            // matches, GetMethod returns null and Invoke throws. A new instance is made on every
            // call.
            Type convertClassType = TypesContainer.GetOrRegister(keyForConvertClass);
            Type contextTypeForObject = ctx.GetType();
            //反射执行接口方法GetUnitTransQty
            MethodInfo method = convertClassType.GetMethod("GetUnitTransQty", new Type[] { contextTypeForObject, typeof(long), typeof(long), typeof(long), typeof(decimal) });
            object converter = Activator.CreateInstance(convertClassType);
            object result = method.Invoke(converter, new object[] { ctx, materialId, sourceUnitId, destUnitId, qty });
            // The reflected return value is turned into text and parsed back into a decimal, so a
            // null result would throw here.
            return decimal.Parse(result.ToString());
        }

        /// <summary>
        /// 值转换 基本单位-->指定单位
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="materialId">物料Id</param>
        /// <param name="destUnitId">目标单位</param>
        /// <param name="qty">基本数量</param>
        /// <returns></returns>
        public decimal GetUnitTransQty(Context ctx, long materialId, long destUnitId, decimal qty)
        {
            //实例化采购物料的对应操作类
            string keyForConvertClass = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            // Same reflection pattern as above, but for the four-argument overload that takes no
            // source unit.
            Type convertClassType = TypesContainer.GetOrRegister(keyForConvertClass);
            Type contextTypeForObject = ctx.GetType();
            //反射执行接口方法GetUnitTransQty
            MethodInfo method = convertClassType.GetMethod("GetUnitTransQty", new Type[] { contextTypeForObject, typeof(long), typeof(long), typeof(decimal) });
            object converter = Activator.CreateInstance(convertClassType);
            object result = method.Invoke(converter, new object[] { ctx, materialId, destUnitId, qty });
            return decimal.Parse(result.ToString());
        }

        /// <summary>
        /// [按数量精度控制] 基本数量转换为指定数量，注意：存在多余诉精度错误
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="materialId">物料Id</param>
        /// <param name="destUnitId">目标单位</param>
        /// <param name="baseqty">基本数量值</param>
        /// <returns></returns>
        public decimal GetDestUnitQtyByBaseQty(Context ctx, long materialId, long destUnitId, decimal baseqty)
        {
            //实例化采购物料的对应操作类
            string keyForConvertClass = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            // Same reflection steps, calling GetDestUnitQtyByBaseQty with the material, target
            // unit and base quantity.
            Type convertClassType = TypesContainer.GetOrRegister(keyForConvertClass);
            Type contextTypeForObject = ctx.GetType();
            //反射执行接口方法GetDestUnitQtyByBaseQty
            MethodInfo method = convertClassType.GetMethod("GetDestUnitQtyByBaseQty", new Type[] { contextTypeForObject, typeof(long), typeof(long), typeof(decimal) });
            object converter = Activator.CreateInstance(convertClassType);
            object result = method.Invoke(converter, new object[] { ctx, materialId, destUnitId, baseqty });
            return decimal.Parse(result.ToString());
        }

        /// <summary>
        /// [按数量精度控制] ,<b>值转换 数量-->基本单位数量</b>
        /// 主要用于：1)单据转换是由目标单据数量反推源单数量，固换算时直接根据单位进行换算，2)按转换率换算方式换算。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="materialId">物料Id</param>
        /// <param name="unitId">数值所在的单位</param>
        /// <param name="qty">数值</param>
        /// <returns>基本单位数量</returns>
        public decimal GetBaseUnitQty(Context ctx, long materialId, long unitId, decimal qty)
        {
            //实例化采购物料的对应操作类
            string keyForConvertClass = "Kingdee.K3.BD.App.Core.UnitConvertService,Kingdee.K3.BD.App.Core";
            // Same reflection steps, calling GetBaseUnitQty. The quantity and its unit are passed
            // in, and the result is parsed back as the base-unit quantity.
            Type convertClassType = TypesContainer.GetOrRegister(keyForConvertClass);
            Type contextTypeForObject = ctx.GetType();
            //反射执行接口方法GetBaseUnitQty
            MethodInfo method = convertClassType.GetMethod("GetBaseUnitQty", new Type[] { contextTypeForObject, typeof(long), typeof(long), typeof(decimal) });
            object converter = Activator.CreateInstance(convertClassType);
            object result = method.Invoke(converter, new object[] { ctx, materialId, unitId, qty });
            return decimal.Parse(result.ToString());
        }
        #endregion

        #region 生命周期钩子
        /// <summary>
        /// Puts the business info and row into an ExpandoObject under the keys ActiveInfo and
        /// ActiveObject, builds IsPushFuncDefine from it, and invokes the function it defines. If
        /// GetFuncDefine returns anything other than Func&lt;bool&gt;, the cast gives null and the
        /// call throws.
        /// </summary>
        public bool IsPush(BusinessInfo businessInfo, BOSDynamicRow dyRow)
        {
            dynamic calcAcctPaidNotConfirmParam = new ExpandoObject();
            var calcAcctPaidNotConfirmParamDic = calcAcctPaidNotConfirmParam as IDictionary<string, object>;
            calcAcctPaidNotConfirmParamDic["ActiveInfo"] = businessInfo;
            calcAcctPaidNotConfirmParamDic["ActiveObject"] = dyRow;

            dynamic expTool = new IsPushFuncDefine(calcAcctPaidNotConfirmParam);
            var expfunc = (expTool.GetFuncDefine() as Func<bool>);
            var isPush = expfunc();
            return isPush;
        }

        /// <summary>
        /// Same steps as IsPush, but evaluated through IsDrawFuncDefine.
        /// </summary>
        public bool IsDraw(BusinessInfo businessInfo, BOSDynamicRow dyRow)
        {
            dynamic calcAcctPaidNotConfirmParam = new ExpandoObject();
            var calcAcctPaidNotConfirmParamDic = calcAcctPaidNotConfirmParam as IDictionary<string, object>;
            calcAcctPaidNotConfirmParamDic["ActiveInfo"] = businessInfo;
            calcAcctPaidNotConfirmParamDic["ActiveObject"] = dyRow;

            dynamic expTool = new IsDrawFuncDefine(calcAcctPaidNotConfirmParam);
            var expfunc = (expTool.GetFuncDefine() as Func<bool>);
            var isDraw = expfunc();
            return isDraw;
        }
        #endregion

        /// <summary>
        /// 业务对象状态-关联数量获取
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entityData"></param>
        /// <param name="businessInfo"></param>
        /// <param name="billTracker"></param>
        /// <param name="targetStateKey"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetStateLinkAmount(Context ctx, DynamicObject entityData, BusinessInfo businessInfo, BillTrackerElement billTracker, string targetStateKey)
        {
            // Both GetStateLinkAmount overloads create a TrackerDataService for the context and
            // forward the call. They differ only in whether the states come from a tracker element
            // or are given directly.
            TrackerDataService trackerDataService = new TrackerDataService(ctx);
            return trackerDataService.GetStateLinkAmount(entityData, businessInfo, billTracker, targetStateKey);
        }

        /// <summary>
        /// 业务对象状态-关联数量获取
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sourceState"></param>
        /// <param name="targetState"></param>
        /// <param name="sourceIds"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetStateLinkAmount(Context ctx, BusinessStateElement sourceState, BusinessStateElement targetState, long[] sourceIds)
        {
            TrackerDataService trackerDataService = new TrackerDataService(ctx);
            return trackerDataService.GetStateLinkAmount(sourceState, targetState, sourceIds);
        }

        /// <summary>
        /// 关联套件是否同源
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="isv"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public bool IsSameIsv(Context ctx, ISV isv, string packageId)
        {
            // The rules are checked in order. A blank package matches any caller. A null isv
            // matches nothing. The built-in package matches only a KINGDEE id or dev code, and the
            // case is ignored in every comparison.
            if (string.IsNullOrWhiteSpace(packageId))
            {
                return true;
            }
            if (isv == null)
            {
                return false;
            }
            if (packageId.ToUpperInvariant() == "K3CLOUD_ERP")
            {
                if (isv.Id.ToUpperInvariant() == "KINGDEE" || isv.DevCode.ToUpperInvariant() == "KINGDEE")
                {
                    return true;
                }
                return false;
            }
            const string SQL = @"select a.fisvid,a.fdevcode from t_bos_installedpackage a where a.fpkgid=@fpkgid";
            var p1 = new SqlParam("@fpkgid", KDDbType.AnsiString, packageId);
            // Only the first row is used. If the package is not installed, no row comes back and
            // the answer is false.
            var dyCollection = DBUtils.ExecuteDynamicObject(ctx, SQL, null, null, CommandType.Text, p1);
            if (dyCollection == null || dyCollection.Count == 0)
            {
                return false;
            }
            var dy = dyCollection[0];
            //K3CLOUD套件
            if (dy["fisvid"].ToString().ToUpperInvariant() == "KINGDEE")
            {
                if (isv.Id.ToUpperInvariant() == "KINGDEE" || isv.DevCode.ToUpperInvariant() == "KINGDEE")
                {
                    return true;
                }
                return false;
            }
            //二方套件
            if (isv.DevCode.ToUpperInvariant() == dy["fdevcode"].ToString().ToUpperInvariant())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否金蝶内置套件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public bool IsKingdeeIsv(Context ctx, string packageId)
        {
            // Unlike IsSameIsv, there is no blank check first, so a null packageId throws here.
            // The built-in package id answers true without a query.
            if (packageId.ToUpperInvariant() == "K3CLOUD_ERP")
            {
                return true;
            }
            const string SQL = @"select a.fisvid,a.fdevcode from t_bos_installedpackage a where a.fpkgid=@fpkgid";
            var p1 = new SqlParam("@fpkgid", KDDbType.AnsiString, packageId);
            var dyCollection = DBUtils.ExecuteDynamicObject(ctx, SQL, null, null, CommandType.Text, p1);
            // No row, or a row whose isv is anything but KINGDEE, falls through to false.
            if (dyCollection != null && dyCollection.Count > 0)
            {
                var dy = dyCollection[0];
                //K3CLOUD套件
                if (dy["fisvid"].ToString().ToUpperInvariant() == "KINGDEE")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 更新转换规则版本
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="baseMeta"></param>
        public void UpdateConvertRuleVersion(Context ctx, ConvertRuleMetaData baseMeta)
        {
            ConvertMetaDataService service = new ConvertMetaDataService(ctx);
            service.UpdateConvertRuleVersion(baseMeta);
        }

        /// <summary>
        /// 尾差修正
        /// </summary>
        /// <returns></returns>
        public IOperationResult CorrectTailDiff(Context ctx, TailDiffType diffType, DynamicObject[] dataEntitis, BusinessInfo bInfo)
        {
            // A new TailDiffService is created per call and given the context directly, unlike the
            // services above, which take it in their constructors.
            TailDiffService service = new TailDiffService();
            return service.CorrectTailDiff(ctx, diffType, dataEntitis, bInfo);
        }

        /// <summary>
        /// 是否显示未取到数据的原因
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool GetEnableWhyNoData(Context ctx)
        {
            SystemParameterService systemParameterService = new SystemParameterService();
            // Reads FNotShowWhyNoData from the BF_SystemParameter form, with 0 for every id
            // argument.
            var paramVal = systemParameterService.GetParamter(ctx, 0L, 0L, "BF_SystemParameter", "FNotShowWhyNoData", 0L);
            // The stored flag is inverted: a missing value or false means reasons are shown
            // (true), and true means they are hidden (false).
            if (paramVal == null || !Convert.ToBoolean(paramVal))
            {
                return true;
            }
            return false;
        }
    }
}
