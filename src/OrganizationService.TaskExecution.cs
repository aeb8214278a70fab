/*
 * Runs scheduled compute tasks for the organization service. Execute reads the task's
 * "AutoAllocateType" property, clears this type's cache for the task's database, and passes the
 * task to the handler for that type. Each handler reads its inputs from the task's property bag
 * ("paras", "AutoAllocate", "DestIds") and cancels the task when a required one is missing or
 * null. The sync handlers pass one record, or an array of records, to allocation-table updaters.
 * The copy-org path groups control-policy rows by base data type and orders the types by a
 * configured sequence; for each type it queries the eligible records, allocates them in batches to
 * the target organization and saves one log record of the outcome.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
	/// <summary>
	/// 组织机构服务
	/// </summary>
	public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        /// <summary>
        /// 执行数据同步任务
        /// </summary>
        /// <param name="ctx"></param>
        public void Execute(ComputeContext ctx)
        {
            // A task with no "AutoAllocateType" property, or a null one, is cancelled before any
            // cache is touched.
            object type;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocateType", out type) || type == null)
            {
                ctx.CancelTask();
                Logger.Info("Multi-Org", "this task had been cancel");
                return;
            }
            Logger.Info("Multi-Org", type.ToString() + " had running,Execute Function");
            // The cache for this service type in the task's database is cleared once per run,
            // before dispatch and outside the try block, so every handler starts from freshly
            // loaded cached data.
            CacheUtil.ClearCache(ctx.Task.BOSContext.DBId, this.GetType().FullName);
            try
            {
                // The property's text picks the handler. A value that matches no constant falls to
                // default, and the task then ends with nothing done and without being cancelled.
                switch (type.ToString())
                {
                    case solutionType:
                        this.ExcuteAutoAllocateSolution(ctx);
                        break;
                    case planType:
                        this.ExcuteAutoAllocatePlan(ctx);
                        break;
                    case allocateAfterCopyOrg:
                        this.ExcuteAllocateAfterCopyOrg(ctx);
                        break;
                    case syncAllocateInfo:
                        this.ExcuteSyncAllocateInfo(ctx);
                        break;
                    case syncAllocateStatus:
                        this.ExcuteSyncAllocateStatus(ctx);
                        break;
                    case syncAllocateInfos:
                        this.ExcuteSyncAllocateInfos(ctx);
                        break;
                    case syncAllocateStatuses:
                        this.ExcuteSyncAllocateStatuses(ctx);
                        break;
                    case syncFailInfos:
                        this.SyncFailData(ctx);
                        break;
                    case syncAllocateInfosPart:
                        this.SyncAllocateInfosPart(ctx);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from any handler is logged with its message and swallowed, so a
                // failed run is neither cancelled nor rethrown from here.
                Logger.Error("Multi-Org", ex.Message, ex);
            }
        }
        /// <summary>
        /// 执行自动分配方案同步
        /// </summary>
        /// <param name="ctx"></param>
        private void ExcuteSyncAllocateInfo(ComputeContext ctx)
        {
            // "paras" carries the update type as text. A missing or null value cancels the task.
            object paras;
            if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
            {
                ctx.CancelTask();
                return;
            }
            string updateType = paras.ToString();

            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            SyncAllocateInfo syncAllocateInfo = new SyncAllocateInfo();
            // The single record is wrapped in a one-element array so the same array-based updater
            // serves both the single and the plural tasks. The run time is the current time at
            // this call.
            syncAllocateInfo.UpdateAllocateTable(new DynamicObject[] { (dataEntityObject as DynamicObject) }, updateType, ctx.Task.BOSContext, DateTime.Now, 0, 0);
        }
        /// <summary>
        /// 执行自动分配方案部分主键的同步
        /// </summary>
        /// <param name="ctx"></param>
        private void SyncAllocateInfosPart(ComputeContext ctx)
        {
            object paras;
            if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
            {
                ctx.CancelTask();
                return;
            }
            string updateType = paras.ToString();

            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            object destIds;
            // DestIds limits the update to a subset of keys and must be a HashSet<string>, because
            // the "as" cast gives null for any other type.
            if (!ctx.Task.Properties.TryGetValue("DestIds", out destIds) || destIds == null)
            {
                ctx.CancelTask();
                return;
            }
            SyncAllocateInfo syncAllocateInfo = new SyncAllocateInfo();
            syncAllocateInfo.UpdateAllocateTablePart(new DynamicObject[] { (dataEntityObject as DynamicObject) }, destIds as HashSet<string>, updateType, ctx.Task.BOSContext, DateTime.Now, 0, 0);
        }
        /// <summary>
        /// 执行自动分配方案同步
        /// </summary>
        /// <param name="ctx"></param>
        private void ExcuteSyncAllocateStatus(ComputeContext ctx)
        {
            object paras;
            if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
            {
                ctx.CancelTask();
                return;
            }
            string parasContext = paras.ToString();

            // "paras" is expected as "updateType;documentStatus". For example, "a;b" splits into
            // updateType "a" and documentStatus "b". Segments after the second are ignored, and
            // the text must contain at least one ';' so that a second element exists.
            string[] parasConArray = parasContext.Split(new char[] { ';' });
            string updateType = parasConArray[0];
            string documentStatus = parasConArray[1];

            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            SyncAllocateStatus syncAllocateStatus = new SyncAllocateStatus();
            syncAllocateStatus.UpdateAllocateTable(new DynamicObject[] { (dataEntityObject as DynamicObject) }, updateType, ctx.Task.BOSContext, documentStatus, DateTime.Now, 0, 0);
        }
        /// <summary>
        /// 执行自动分配方案同步
        /// </summary>
        /// <param name="ctx"></param>
        private void ExcuteSyncAllocateInfos(ComputeContext ctx)
        {
            object paras;
            if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
            {
                ctx.CancelTask();
                return;
            }
            string updateType = paras.ToString();

            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            SyncAllocateInfo syncAllocateInfo = new SyncAllocateInfo();
            // Unlike the single-record variant, "AutoAllocate" here already holds an object array,
            // which is passed through unchanged.
            syncAllocateInfo.UpdateAllocateTable((dataEntityObject as object[]), updateType, ctx.Task.BOSContext, DateTime.Now, 0, 0);
        }
        /// <summary>
        /// 执行自动分配方案同步
        /// </summary>
        /// <param name="ctx"></param>
        private void ExcuteSyncAllocateStatuses(ComputeContext ctx)
        {
            object paras;
            if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
            {
                ctx.CancelTask();
                return;
            }
            string parasContext = paras.ToString();

            // Uses the same "updateType;documentStatus" format as the single-record status task.
            string[] parasConArray = parasContext.Split(new char[] { ';' });
            string updateType = parasConArray[0];
            string documentStatus = parasConArray[1];

            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            SyncAllocateStatus syncAllocateStatus = new SyncAllocateStatus();
            syncAllocateStatus.UpdateAllocateTable((dataEntityObject as object[]), updateType, ctx.Task.BOSContext, documentStatus, DateTime.Now, 0, 0);
        }

        /// <summary>
        /// Reads the inputs for allocation after an organization copy and hands them to the
        /// overload below. Unlike the other handlers it has its own catch, so its failures are
        /// logged under the organization category and never reach Execute's handler.
        /// </summary>
        private void ExcuteAllocateAfterCopyOrg(ComputeContext ctx)
        {
            try
            {
                bool isAutoSubmit;
                object paras;
                if (!ctx.Task.Properties.TryGetValue("paras", out paras) || paras == null)
                {
                    // "paras" is optional here. A missing or null value means no auto submit, and
                    // only the exact text "autoSubmit" turns it on.
                    isAutoSubmit = false;
                }
                else
                {
                    isAutoSubmit = paras.ToString() == "autoSubmit";
                }

                object dataEntityObject;
                if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
                {
                    ctx.CancelTask();
                    return;
                }
                ExcuteAllocateAfterCopyOrg(ctx.Task.BOSContext, isAutoSubmit, dataEntityObject);
            }
            catch (Exception ex)
            {
                Logger.Error(ResManager.LoadKDString("组织机构", "002002030032423", SubSystemType.BOS), ResManager.LoadKDString("组织机构赋值后分配", "002002030032424", SubSystemType.BOS), ex);
            }
        }

        /// <summary>
        /// The record is an organization with a "BDCtrlPolicy" collection. The organization's own
        /// Id becomes the source org, and each policy row names a base data type and a create org
        /// to allocate from.
        /// </summary>
        private void ExcuteAllocateAfterCopyOrg(Context bosContex, bool isAutoSubmit, object orgRefInfo)
        {
            DynamicObject dataEntityObject = orgRefInfo as DynamicObject;
            DynamicObjectCollection autoAllocInfos = dataEntityObject["BDCtrlPolicy"] as DynamicObjectCollection;
            #region  组织复制后基础资料分配
            long createOrgId = Convert.ToInt64(dataEntityObject["Id"]);
            // The target org and its name come from the first policy row only and are used for
            // every type, so the collection must hold at least one row.
            long useOrgId = Convert.ToInt64(autoAllocInfos[0]["TargetOrgID_Id"]);
            string useOrgName = (autoAllocInfos[0]["TargetOrgID"] as DynamicObject)["Name"].ToString();
            //当前组织用集合
            Dictionary<string, List<long>> baseDataAllocateDic = new Dictionary<string, List<long>>();
            // Groups create orgs by base data type. For example, rows (typeA, org 1), (typeA, org
            // 2) and (typeB, org 1) give typeA → [1, 2] and typeB → [1].
            foreach (DynamicObject autoAllocInfo in autoAllocInfos)
            {
                string baseDataTypeId = autoAllocInfo["BaseDataTypeID_Id"].ToString();
                List<long> allcOrgList;
                if (!baseDataAllocateDic.TryGetValue(baseDataTypeId, out allcOrgList))
                {
                    allcOrgList = new List<long>();
                    baseDataAllocateDic.Add(baseDataTypeId, allcOrgList);
                }
                long curOrgId = Convert.ToInt64(autoAllocInfo["CreateOrgID_Id"]);
                allcOrgList.Add(curOrgId);
                //清空缓存
                ClearBDControlPolicyCache(bosContex, curOrgId, baseDataTypeId);
            }
            // isAutoRuning is passed as true, so the log record's run way becomes "A".
            ExcuteAllocate(bosContex, baseDataAllocateDic, useOrgId, useOrgName, createOrgId, true, isAutoSubmit);
            #endregion
        }

        /// <summary>
        /// Allocates the types in a fixed order. Only a type that is in both the sequence list and
        /// the dictionary is allocated, at most once, and in the list's order.
        /// </summary>
        private void ExcuteAllocate(Context bosCtx, Dictionary<string, List<long>> baseDataAllocateDic, long useOrgId, string curOrgName, long oldOrgId, bool isAutoRuning, bool isAutoSubmit)
        {
            #region 获取基础资料顺序
            // The configured sequence table is read first, ordered by FSEQ.
            List<string> allocateSeqList = new List<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(bosCtx, "select FSEQBASEID from T_ORG_BASEALLOCATESEQ order by FSEQ"))
            {
                while (reader.Read())
                {
                    allocateSeqList.Add(reader[0].ToString());
                }
            }
            // The order comes from the import check priorities, joined to console detail rows by
            // object type, only when no sequence is configured.
            if (allocateSeqList.Count == 0)
            {
                using (IDataReader reader = DBUtils.ExecuteReader(bosCtx, @"select T1.FOBJECTID from T_BAS_IMPPROJCHECKPROP T0 inner join T_META_CONSOLEDETAIL T1 on T0.FOBJECTTYPEID = T1.FDETAILFUNCID order by T0.FPRIORITY"))
                {
                    while (reader.Read())
                    {
                        allocateSeqList.Add(reader[0].ToString());
                    }
                }
            }
            #endregion

            #region TryAllocateAgain
            List<string> hasAllocateDataType = new List<string>();

            // This loop never reaches a type that is in the dictionary but absent from the
            // sequence list.
            foreach (string baseDataTypeId in allocateSeqList)
            {
                List<long> createOrgId;
                if (baseDataAllocateDic.TryGetValue(baseDataTypeId, out createOrgId))
                {
                    // Guards against a type listed twice in the sequence. For example, the list
                    // [A, B, A] allocates A, then B, and skips the second A.
                    string alreadyAllocate = hasAllocateDataType.FirstOrDefault(a => a.Equals(baseDataTypeId));
                    if (string.IsNullOrEmpty(alreadyAllocate))
                    {
                        AllocateBaseDatas(bosCtx, baseDataTypeId, createOrgId, useOrgId, curOrgName, oldOrgId, isAutoRuning, isAutoSubmit);
                        hasAllocateDataType.Add(baseDataTypeId);
                    }

                }
            }
            #endregion
        }

        /// <summary>
        /// Allocates one base data type. It reads the type's table layout from its form metadata,
        /// selects eligible records grouped by create org, and allocates them in batches to the
        /// target org. It then saves a single log record with one detail row per failure.
        /// </summary>
        private void AllocateBaseDatas(Context bosCtx, string baseDataTypeId, List<long> createOrgId, long useOrgId, string curOrgName, long oldOrgId, bool isAutoRuning, bool isAutoSubmit)
        {
            IMetaDataService metaDataService = new MetaDataService();
            FormMetadata fMeta = metaDataService.Load(bosCtx, baseDataTypeId, true) as FormMetadata;
            IAllocateService allocateService = new AllocateService();

            BusinessInfo billInfo = fMeta.BusinessInfo;
            Form form = billInfo.GetForm();
            string billTableName = billInfo.RootTable.Entity.TableName;
            string billCreateOrgCol = form.CreateOrgFieldKey;
            string billUseOrgCol = form.UseOrgFieldKey;
            string billMasteridCol = form.MasterPKFieldName;
            string pkFieldName = form.PkFieldName;
            Entity entity = billInfo.RootTable.Entity;

            //分配查询条件
            List<SqlParam> queryParam = new List<SqlParam>();
            // The create-org list is bound as one array parameter that the fragment built below
            // reads. @useOrgId carries the source (old) org, not the target.
            queryParam.Add(new SqlParam("@IDS", KDDbType.Object, createOrgId.ToArray()));
            queryParam.Add(new SqlParam("@useOrgId", KDDbType.Int64, oldOrgId));
            //数据Id集合
            Dictionary<long, List<object>> typeIdsDict = new Dictionary<long, List<object>>();
            //创建单据服务
            ISaveService srv = ServiceHelper.GetService<ISaveService>();
            var gParam = LoadGlobalParameter(form.Id, bosCtx);

            // Batches hold 500 records unless the form's global parameter supplies its own count.
            int batCount = 500;
            //判断是否有基础资料全局参数
            if (gParam != null)
            {
                batCount = gParam.BatDistributeTimes;
            }
            //取基础资料名称、编码字段
            string numberField = form.NumberFieldKey;
            string nameField = form.NameFieldKey;
            //编码、名称全部
            string numberFullExp = string.Empty;
            string nameFullExp = string.Empty;
            string filterStr = string.Empty;
            //基础资料id对应的code
            Dictionary<string, string> baseDataOrgCodeDic = new Dictionary<string, string>();
            Dictionary<string, string> baseDataOrgNameDic = new Dictionary<string, string>();
            //获取名称、编码字段
            if (!string.IsNullOrWhiteSpace(numberField))
            {
                Field field = billInfo.GetField(numberField);
                numberFullExp = field.TableName + "." + field.FieldName;
            }
            if (!string.IsNullOrWhiteSpace(nameField))
            {
                Field field = billInfo.GetField(nameField);
                nameFullExp = field.TableName + "." + field.FieldName;

                //如果是多种语言的字段，则格式化一下字段
                if (field is MultiLangTextField)
                {
                    // For a multi-language name, the table expression becomes a left join to the
                    // "_L" table on the entry key, and the name is read from that table. filterStr
                    // begins with " and " and sits right after the table expression, so the locale
                    // condition becomes part of the join's ON clause rather than the WHERE clause.
                    billTableName = string.Format(" {0} left join {0}_L on {0}.{1} = {0}_L.{1} ", entity.TableName, entity.EntryPkFieldName);
                    filterStr = string.Format(" and {0}_L.FLocaleId = {1} ", entity.TableName, bosCtx.DefaultLocale.LCID);
                    nameFullExp = field.TableName + "_L." + field.FieldName;
                }
            }
            // The fragment is built for the distinct number of create orgs and is referenced as
            // alias b. Its FID is matched against the create-org column.
            string sqlInState = StringUtils.GetSqlWithCardinality(createOrgId.Distinct().Count(), "@IDS", 1, false);
            // Selects the key, create org, number and name of rows whose master key is used by the
            // source org under a listed create org. Only rows whose create org equals their use
            // org are kept. The reader columns are 0 key, 1 create org, 2 number and 3 name.
            string sqlStr = string.Format(@" select {7}.{8}, {7}.{1}, {5}, {6} from {0} {4} where  {3} in (select {3} from {0}  {4} where EXISTS ( " + sqlInState + " WHERE b.FID={7}.{1}) and {7}.{2} = @useOrgId ) and {7}.{1} = {7}.{2} ",
                billTableName, billCreateOrgCol, billUseOrgCol, billMasteridCol, filterStr, numberFullExp, nameFullExp, entity.TableName, pkFieldName);
            // Only records with forbid status 'A' and document status 'C' are allocated.
            sqlStr += string.Format(" and {0}.FForbidStatus='A' and {0}.FDocumentStatus='C' ", entity.TableName);
            using (IDataReader reader = DBUtils.ExecuteReader(bosCtx, sqlStr, queryParam))
            {
                while (reader.Read())
                {
                    // Keys are grouped by create org so each org's records are allocated with that
                    // org as the source.
                    long curOrgId = Convert.ToInt64(reader[1]);
                    List<object> billIds;
                    if (!typeIdsDict.TryGetValue(curOrgId, out billIds))
                    {
                        billIds = new List<object>();
                        typeIdsDict.Add(curOrgId, billIds);
                    }
                    billIds.Add(reader[0]);

                    var billpkId = reader[0].ToString();
                    var numberExp = reader[2].ToString();
                    var nameExp = reader[3].ToString();
                    // The number and name are kept per key, with the first one seen winning. They
                    // label the failed detail rows later.
                    if (!baseDataOrgCodeDic.ContainsKey(billpkId))
                    {
                        baseDataOrgCodeDic.Add(billpkId, numberExp);
                    }
                    if (!baseDataOrgNameDic.ContainsKey(billpkId))
                    {
                        baseDataOrgNameDic.Add(billpkId, nameExp);
                    }
                }
            }

            // Each base data type gets one log record. Its detail collection gathers rows from
            // every batch and every create org before the single save at the end.
            FormMetadata allocateLogMd = metaDataService.Load(bosCtx, "ORG_AutoAllocateLogInfo", true) as FormMetadata;
            DynamicObject logDynamicObj = (allocateLogMd.BusinessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject);
            logDynamicObj["ObjectTypeID_Id"] = baseDataTypeId;
            // The run way is "A" for automatic runs and "M" otherwise.
            logDynamicObj["RunWay"] = isAutoRuning ? "A" : "M";
            logDynamicObj["StartTime"] = DateTime.Now;
            IOperationResult saveRes = null;
            DateTime allocateStartTime = DateTime.Now;
            // The status starts as "F" and stays "F" when no batch returns a result.
            string logAllocateRunStatus = "F";
            int sumSuccessCount = 0;
            int sumFailCount = 0;

            foreach (long curCreateOrgId in typeIdsDict.Keys)
            {
                List<object> pkIds = typeIdsDict[curCreateOrgId];

                //去重
                if (pkIds.Count > 0)
                {
                    // Duplicate keys are removed so no record lands in two batches.
                    pkIds = pkIds.Distinct().ToList();
                }

                int i = 0;
                // Slices the keys into batches of batCount. For example, 1200 keys with a count of
                // 500 give keys 0–499, then 500–999, then the remaining 200; after that i equals
                // the count and the loop ends.
                while (i < pkIds.Count)
                {
                    List<object> currPkIds;
                    if (pkIds.Count - i > batCount)
                    {
                        currPkIds = pkIds.GetRange(i,batCount);
                        i += batCount;
                    }
                    else
                    {
                        currPkIds = pkIds.GetRange(i, pkIds.Count - i);
                        i = pkIds.Count;
                    }
                    Logger.Info("复制后自动分配", "将" + baseDataTypeId + "从" + curCreateOrgId + "到组织" + useOrgId + "（" + curOrgName + "）：" +
                        "总数：" + pkIds.Count + "，当前分配数量：" + currPkIds.Count + ", 当前已分配数量：" + i + ", 配置的数量：" + batCount, true);
                    // Each batch gets a fresh parameter that names the current create org as the
                    // source, uses copy-type allocation, and carries the target org and its name.
                    AllocateParameter param = new AllocateParameter(fMeta.BusinessInfo, fMeta.InheritPath, curCreateOrgId, BOSEnums.Enu_AllocateType.Copy, "Allocate");
                    param.PkId = currPkIds;
                    param.DestOrgId = useOrgId;
                    // The service's own result logging is turned off; this method records the
                    // results in its own log record instead.
                    param.IsLogResult = false;
                    param.DestOrgName = curOrgName;
                    param.AutoSubmitAndAudit = isAutoSubmit;
                    var auAllocDelDObjs = logDynamicObj["AutoAllocLogDetail"] as DynamicObjectCollection;

                    saveRes = allocateService.Allocate(bosCtx, param);
                    if (saveRes != null)
                    {
                        // The failure total counts validation errors only. Failed operate results
                        // add detail rows below but are not added to this total.
                        sumFailCount += saveRes.ValidationErrors.Count;
                        sumSuccessCount += saveRes.SuccessDataEnity == null ? 0 : saveRes.SuccessDataEnity.Count();

                        //设置总体运行状态
                        if (saveRes.ValidationErrors.Count == 0)
                        {
                            // The status is reset by every batch that returns a result. A clean
                            // batch sets "S"; a batch with errors sets "P" once any success has
                            // been counted so far; otherwise the value is kept. For example, a
                            // batch with 0 successes and 3 errors followed by one with 5 successes
                            // and no errors ends as "S", while the reverse order ends as "P".
                            logAllocateRunStatus = "S";
                        }
                        //部分成功
                        else if (sumSuccessCount > 0)
                        {
                            logAllocateRunStatus = "P";
                        }
                    }
                    if (saveRes == null)
                    {
                        continue;
                    }
                    // A batch with no result adds no detail rows. Each validation error
                    // becomes one failed detail row, and its title and remark are cut to 500 and
                    // 2000 characters.
                    foreach (ValidationErrorInfo errorInfo in saveRes.ValidationErrors)
                    {
                        var detailLogDynamicObj = (auAllocDelDObjs.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject);
                        string objectTypeId;
                        // Each validation error is matched to its record by BillPKID through the
                        // number and name maps. An unknown key leaves those detail fields unset.
                        if (baseDataOrgCodeDic.TryGetValue(errorInfo.BillPKID, out objectTypeId))
                        {
                            detailLogDynamicObj["DetailObjectTypeId"] = objectTypeId;
                        }
                        string objectTypeName;
                        if (baseDataOrgNameDic.TryGetValue(errorInfo.BillPKID, out objectTypeName))
                        {
                            detailLogDynamicObj["DetailObjectTypeName"] = objectTypeName;
                        }
                        string errorTitle = "";
                        if (errorInfo.Title != null)
                        {
                            errorTitle = errorInfo.Title.Length > 500 ? errorInfo.Title.Substring(0, 500) : errorInfo.Title;
                        }
                        string errorMessage = "";
                        if (errorInfo.Message != null)
                        {
                            errorMessage = errorInfo.Message.Length > 2000 ? errorInfo.Message.Substring(0, 2000) : errorInfo.Message;
                        }
                        detailLogDynamicObj["DetailTitle"] = errorTitle;
                        detailLogDynamicObj["DetailRemark"] = errorMessage;
                        detailLogDynamicObj["DetailStatus"] = "F";
                        detailLogDynamicObj["CreateOrgID_Id"] = curCreateOrgId;
                        detailLogDynamicObj["AllocateOrgID_Id"] = useOrgId;
                        auAllocDelDObjs.Add(detailLogDynamicObj);
                    }

                    // Operate results are scanned as well. Each unsuccessful one adds another
                    // failed detail row, looked up by the text of its PKValue and titled with its
                    // Name.
                    foreach (OperateResult errorInfo in saveRes.OperateResult)
                    {
                        if (!errorInfo.SuccessStatus)
                        {
                            var detailLogDynamicObj = (auAllocDelDObjs.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject);
                            string objectTypeId;
                            if (baseDataOrgCodeDic.TryGetValue(errorInfo.PKValue.ToString(), out objectTypeId))
                            {
                                detailLogDynamicObj["DetailObjectTypeId"] = objectTypeId;
                            }
                            string objectTypeName;
                            if (baseDataOrgNameDic.TryGetValue(errorInfo.PKValue.ToString(), out objectTypeName))
                            {
                                detailLogDynamicObj["DetailObjectTypeName"] = objectTypeName;
                            }
                            string errorTitle = "";
                            if (errorInfo.Name != null)
                            {
                                errorTitle = errorInfo.Name.Length > 500 ? errorInfo.Name.Substring(0, 500) : errorInfo.Name;
                            }
                            string errorMessage = "";
                            if (errorInfo.Message != null)
                            {
                                errorMessage = errorInfo.Message.Length > 2000 ? errorInfo.Message.Substring(0, 2000) : errorInfo.Message;
                            }
                            detailLogDynamicObj["DetailTitle"] = errorTitle;
                            detailLogDynamicObj["DetailRemark"] = errorMessage;
                            detailLogDynamicObj["DetailStatus"] = errorInfo.SuccessStatus ? "S" : "F";
                            detailLogDynamicObj["CreateOrgID_Id"] = curCreateOrgId;
                            detailLogDynamicObj["AllocateOrgID_Id"] = useOrgId;
                            auAllocDelDObjs.Add(detailLogDynamicObj);
                        }

                    }
                }
            }
            //输出日志
            logDynamicObj["RunStatus"] = logAllocateRunStatus;
            // The elapsed time is stored as a date by parsing the span's text back. For example,
            // 12.5 seconds gives "00:00:12.5000000", which is read as that time of day on the
            // current date.
            logDynamicObj["UsedTime"] = DateTime.Parse((DateTime.Now - allocateStartTime).ToString());
            // When nothing was counted, the remark says there was no data to allocate. Otherwise
            // it gives the total, the successes and the failures, where the total is the sum of
            // the other two.
            if (sumFailCount + sumSuccessCount == 0)
            {
                logDynamicObj["Remark"] = ResManager.LoadKDString("没有可以分配的数据", "002002030029552", SubSystemType.BOS);
            }
            else
            {
                logDynamicObj["Remark"] = string.Format(ResManager.LoadKDString("一共分配{0}条，成功{1}条，失败{2}条", "002002030029028", SubSystemType.BOS), sumFailCount + sumSuccessCount, sumSuccessCount, sumFailCount);
            }
            // The machine name and context id are always appended to the remark.
            logDynamicObj["Remark"] = logDynamicObj["Remark"] + string.Format(ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.BOS), bosCtx.ComputerName, bosCtx.ContextId);
            // The log is saved once per type, even when the query selected no record.
            srv.Save(bosCtx, new DynamicObject[] { logDynamicObj });
        }

        /// <summary>
        /// Builds a filter field for a select field. Lookup kinds get a FilterLookUpField with
        /// their lookup field and display column; any other kind gets a plain FilterField. When
        /// refFieldAppearance is given, its field supplies the compare group, the default compare,
        /// the editors, the date handling and the sub-field sequence, while the key, sequence,
        /// entity and element types still come from fieldAppearance.
        /// </summary>
        private FilterField CreateFilterField(Context ctx, SelectField selectField, FieldAppearance fieldAppearance, FieldAppearance refFieldAppearance = null)
        {
            FieldAppearance realFieldAppearance = fieldAppearance;
            if (refFieldAppearance != null)
            {
                realFieldAppearance = refFieldAppearance;
            }
            FilterField tempField;
            // The complex lookup is tested before the plain lookup, whose branch it would
            // otherwise enter. This order gives it the DispalyFieldName2 display column instead of
            // the plain branch's one.
            if (selectField is SelectComplexLookUpField)
            {
                tempField = new FilterLookUpField();
                ((FilterLookUpField)tempField).LookUpField = ((SelectLookUpField)((SelectComplexLookUpField)selectField)).LookUpField;
                ((FilterLookUpField)tempField).SrcFieldName = ((SelectComplexLookUpField)selectField).DispalyFieldName2;
            }
            else if (selectField is SelectLookUpField)
            {
                tempField = new FilterLookUpField();
                ((FilterLookUpField)tempField).LookUpField = ((SelectLookUpField)selectField).LookUpField;
                ((FilterLookUpField)tempField).SrcFieldName = ((SelectLookUpField)selectField).DispalyFieldName;
            }
            else if (selectField is SelectFlexLookUpField)
            {
                tempField = new FilterLookUpField();
                ((FilterLookUpField)tempField).LookUpField = ((SelectFlexLookUpField)selectField).LookUpField2;
                ((FilterLookUpField)tempField).SrcFieldName = ((SelectFlexLookUpField)selectField).DispalyFieldName2;
            }
            else
            {
                tempField = new FilterField();
            }
            tempField.Key = fieldAppearance.Key;
            tempField.Caption = selectField.Caption;
            tempField.FieldName = selectField.Key;
            tempField.Seq = fieldAppearance.Field.ListTabIndex;
            tempField.EntityKey = fieldAppearance.Field.EntityKey;
            tempField.FieldType = selectField.FieldType;
            tempField.CompareGroupID = realFieldAppearance.Field.ConditionType;
            tempField.DefaultCompareID = realFieldAppearance.Field.DefaultCondition;
            if (refFieldAppearance != null)
            {
                tempField.SubFieldSeq = refFieldAppearance.Tabindex;
            }
            tempField.Editor = realFieldAppearance.CreateFilterEditorControl();

            tempField.QuickFilterEditor = realFieldAppearance.CreateQuickFilterEditorControl();
            tempField.EntityCaption = fieldAppearance.Field.Entity.Name;
            tempField.ElementTypeID = fieldAppearance.ElementType;
            tempField.QuickFilterElementTypeID = fieldAppearance.GetQuickFilterElementType();

            // Without a region, no date mask is set.
            if (ctx.Region == null)
            {
                return tempField;
            }
            // A date field that does not use the region takes fieldAppearance's Mask, or "" when
            // it has none. A region-aware date field takes the short date pattern, and any other
            // region-aware date-time field takes the full date-time pattern. The chosen mask is
            // put on the editor even when it is empty.
            if (realFieldAppearance.Field is DateTimeField)
            {
                string formater = "";
                if (!((realFieldAppearance.Field as DateTimeField).IsUseRegion))
                {
                    if (fieldAppearance.Mask != null)
                    {
                        formater = fieldAppearance.Mask;
                    }
                }
                else if (realFieldAppearance.Field is DateField)
                {
                    formater = ctx.Region.DateTimeFormat.ShortDatePattern;
                }
                else
                {
                    formater = ctx.Region.DateTimeFormat.FullDateTimePattern;
                }
                tempField.Editor.Put("mask", formater);
            }
            return tempField;
        }

        /// <summary>
        /// Runs the allocation solution task. It needs "AutoAllocate" to be a record holding its
        /// allocation info rows and its object type id, which are passed to AllocateSolution
        /// together with the task's context.
        /// </summary>
        private void ExcuteAutoAllocateSolution(ComputeContext ctx)
        {
            object dataEntityObject;
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out dataEntityObject) || dataEntityObject == null)
            {
                ctx.CancelTask();
                return;
            }
            DynamicObject dataEntity = dataEntityObject as DynamicObject;
            DynamicObjectCollection autoalinfo = dataEntity["AutoALLOCATINFO"] as DynamicObjectCollection;
            string bFormId = dataEntity["ObjectTypeID_Id"] as string;
            AllocateSolution(ctx, bFormId, null, dataEntity, autoalinfo, ctx.Task.BOSContext, false);
        }
    }
}
