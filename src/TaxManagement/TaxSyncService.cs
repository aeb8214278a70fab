/*
 * Synchronizes tax data for tax administration plans to a remote invoice cloud API, either on a
 * schedule or as a manually submitted background task. The scheduled path (Run, then Sync) finds
 * due plans, syncs each one whose execution cycle has not ended, then batch-writes each plan's
 * next execution time. The manual path (ManualSyncTax, then Execute) queues a task that the
 * compute runner later hands back to this class. Both paths go through SyncTax, which checks the
 * integration config, resolves a data plugin, and calls GenAndSendTaxFiles. That method gets a
 * token and uploads a compressed, encrypted payload for each data item, recording per-item results
 * in one execution log record that is saved at the end.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Computing;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.TaxManagement;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Computing;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Security;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Warn.Time;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.App.Core.TaxManagement
{
    /// <summary>
    /// Serves as the schedule handler, the sync service and the compute executor, so ManualSyncTax
    /// can set ExecutorType to this same class and have Execute run the queued work.
    /// </summary>
    public class TaxSyncService : IScheduleService, ITaxSyncService, IComputeTaskExecutor
    {
        /// <summary>
        /// Scheduled entry point; only plans whose FBillStatus is 'A' are considered, and "FTIME"
        /// holds each plan's next execution time.
        /// </summary>
        public void Run(Context ctx, Schedule schedule)
        {
            Sync(ctx, "BAS_TaxAdministration", "FSyncCycle", "FTIME", " AND FBillStatus = 'A' ");
        }

        /// <summary>
        /// sqlWhere is appended verbatim after the FSYNCCYCLE condition, so it must begin with "
        /// AND ". Plans are due when their execution-time field is at or before now, or is still
        /// null.
        /// </summary>
        private void Sync(Context ctx,String formId,String cycleFieldKey,string excuteTimeField,String sqlWhere = "")
        {
            IDBService dBService = ServiceHelper.GetService<IDBService>();
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();

            global::Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo = ((FormMetadata)metaDataService.Load(ctx, formId,true)).BusinessInfo;

            // The cycle field is a base data reference; its RefIDDynamicProperty yields the
            // referenced cycle's ID and is read for every loaded plan below.
            BaseDataField baseDataField = businessInfo.GetField(cycleFieldKey) as BaseDataField;

            List<object> ids = new List<object>();
            string sql = string.Format("SELECT FID FROM {0} WHERE ({1} <= @FEXCUTEDATE OR {1} IS NULL ) AND FSYNCCYCLE > 0"+ sqlWhere, businessInfo.RootTable.Entity.TableName, excuteTimeField);
            using (IDataReader dataReader = dBService.ExecuteReader(ctx, sql, new List<SqlParam> { new SqlParam("@FEXCUTEDATE", KDDbType.DateTime, DateTime.Now) })
)
            {
                while (dataReader.Read())
                {
                    ids.Add(dataReader[0]);
                }
            }
            Logger.Info("发票云同步", string.Format("同步信息：{0}条", ids.Count), true);

            // An empty result leaves every plan's execution time as it was and skips the batch
            // update.
            if (ids.Count == 0)
            {
                return;
            }

            IViewService viewService = ServiceHelper.GetService<IViewService>();

            DynamicObject[] planObjs = viewService.Load(ctx, ids.ToArray(), businessInfo.GetDynamicObjectType());

            List<object> exCycleIds = new List<object>();
            // Maps cycle ID text to plan ID text so each cycle's next time can be written back to
            // the plan that owns it. Add throws if two due plans reference the same cycle, so each
            // cycle may be shared by at most one due plan.
            Dictionary<string, String> dict = new Dictionary<string, String>();
            foreach (DynamicObject planObj in planObjs)
            {
                var excuteId = baseDataField.RefIDDynamicProperty.GetValue(planObj).ToString();
                var planId = planObj["Id"].ToString();
                exCycleIds.Add(excuteId);
                dict.Add(excuteId, planId);
            }

            FormMetadata formMetadata = metaDataService.Load(ctx, "BAS_ExcuteCycle4Tax", true) as FormMetadata;
            BusinessInfo cycleBusinessInfo = formMetadata.BusinessInfo;
            viewService = ServiceHelper.GetService<IViewService>();
            DynamicObject[] cycleObjs = viewService.Load(ctx, exCycleIds.ToArray(), cycleBusinessInfo.GetDynamicObjectType());

            List<DynamicObject> excuteCyclObjs = new List<DynamicObject>();
            // Indexes the loaded cycles by numeric ID so each plan can find its cycle without a
            // nested scan; a plan whose cycle did not load is silently skipped.
            Dictionary<long, DynamicObject> cyclDict = new Dictionary<long, DynamicObject>();
            foreach (DynamicObject cyclObj in cycleObjs)
            {
                cyclDict.Add(Convert.ToInt64(cyclObj["Id"]), cyclObj);
            }
            foreach (DynamicObject planObj in planObjs)
            {
                if (baseDataField.RefIDDynamicProperty.GetValue(planObj) != null)
                {
                    //与方案关联的周期
                    long excuteId = Convert.ToInt64(baseDataField.RefIDDynamicProperty.GetValue(planObj));

                    DynamicObject cyclObj = null;
                    if (cyclDict.TryGetValue(excuteId, out cyclObj))
                    {
                        // A cycle past its ENDTIME is neither synced nor rescheduled, so its plan
                        // keeps its old execution time and is selected again on later runs.
                        if (cyclObj["ENDTIME"] != null)
                        {
                            var endDate = Convert.ToDateTime(cyclObj["ENDTIME"]);
                            if (DateTime.Now > endDate)
                            {
                                //已经过了结束时间，不再执行
                                continue;
                            }
                        }
                        excuteCyclObjs.Add(cyclObj);
                        // Each plan is synced synchronously with no compute context, so no task
                        // progress is reported on this path.
                        SyncTax(ctx, planObj, "A");
                    }
                }
            }

            // Columns are FID then the execution-time field, matching the order of the values
            // array loaded below.
            DataTable table = PrepareDataTable(excuteTimeField);
            table.BeginLoadData();

            foreach (DynamicObject exCycObj in excuteCyclObjs)
            {

                DateTime fExcuteTime = Convert.ToDateTime(exCycObj["EXECUTETIME"]);
                string curCycleKeyId = exCycObj["Id"].ToString();
                
                ExecuteIntervalUnit rp2;
                // If UNIT does not parse, TryParse leaves rp2 at the enum's default value, and
                // that unit drives the schedule calculation.
                Enum.TryParse<ExecuteIntervalUnit>(exCycObj["UNIT"].ToString(), out rp2);

                WarnScheduleTime scheduTime = WarnScheduleTime.GetInstance(rp2);
                scheduTime.LoadData(exCycObj);
                //根据方案最新时间，与当前时间获取下次执行时间
                DateTime nextDateTime = scheduTime.GetNextDateTime(fExcuteTime, DateTime.Now, false);

                object[] values = new object[] { dict[curCycleKeyId], nextDateTime };
                table.LoadDataRow(values, true);
            }
            table.EndLoadData();

            // Happens when every due plan was skipped because its cycle was missing or had ended.
            if (table.Rows.Count == 0)
            {
                return;
            }

            // The batch update targets the DataTable's own name, so T_BAS_TAXADMINISTRATION is the
            // table that receives the new times.
            BatchSqlParam sqlParams = new BatchSqlParam(table.TableName, table, "");
            sqlParams.AddSetExpression(excuteTimeField, KDDbType.DateTime, excuteTimeField);
            sqlParams.AddWhereExpression("FID", KDDbType.Int64, "FID", "");
            DBUtils.BatchUpdate(ctx, sqlParams, "");
        }

        /// <summary>
        /// Returns right away with a success result; the actual sync runs later in Execute. The
        /// caller gets the new ComputeId as the result Number to track the task.
        /// </summary>
        public IOperationResult ManualSyncTax(Context ctx, DynamicObject plan)
        {
            IBackAppService appService = ServiceFactory.GetService<IBackAppService>(ctx);
            var t = new BackAppTask();
            t.BOSContext = ctx;
            t.OriginatorId = ctx.UserId;
            t.ExecutorType = typeof(TaxSyncService);
            t.Title = ResManager.LoadKDString("执行手动发送税务信息", "002002030031807", SubSystemType.BASE);
            // The plan object is carried under the "syncPlan" key, which Execute reads back; the
            // properties are serialized before submission.
            t.Properties = new Dictionary<string, object> { { "syncPlan", plan } };
            t.Status = ComputeStatus.Submitted;
            t.Priority = ComputePriority.Normal;
            t.SerializeProperties(false);
            t.ComputeId = Guid.NewGuid().ToString();
            appService.SubmitTask(ctx, t);
            var formTitle = ResManager.LoadKDString("已经在后台执行，请在后台任务查询！", "002002030031808", SubSystemType.BASE);

            return new OperationResult { IsSuccess = true, FormTitle = formTitle, OperateResult = new OperateResultCollection { new OperateResult{Number=t.ComputeId,Message= formTitle, Name = formTitle, SuccessStatus = true } } };
        }

        /// <summary>
        /// Builds one execution log record and saves it exactly once on every return path. Failures
        /// are reported through the returned result and the log record, not through exceptions.
        /// excuteType is "A" from the scheduled path and "M" from Execute.
        /// </summary>
        private IOperationResult SyncTax(Context ctx, DynamicObject plan, string excuteType, ComputeContext computeCtx = null)
        {
            DynamicObject excuteObj = GetExcuteLogObject(ctx, plan, excuteType);

            OperationResult value = new OperationResult();
            value.IsSuccess = true;

            string dBID = string.Empty;
            // Only the first row of the integration config table is read; an empty table leaves
            // dBID empty and fails the next check.
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, "select FDBID from T_BAS_INVOICECLOUDCONFIG"))
            {
                if (dataReader.Read())
                {
                    dBID = dataReader["FDBID"].ToString();
                }
            }
            //检查当前数据中心与集成向导信息是否一致
            if (string.IsNullOrWhiteSpace(dBID))
            {
                LogFailInfo(ctx, excuteObj, value, ResManager.LoadKDString("未配置发票云集成信息！", "002002030031763", SubSystemType.BASE));
                SaveExcuteLogObject(ctx, excuteObj);
                return value;
            }
            // The configured database ID must match the current context's DBId, compared
            // case-insensitively, before anything is sent.
            if (!dBID.EqualsIgnoreCase(ctx.DBId))
            {
                LogFailInfo(ctx, excuteObj, value, ResManager.LoadKDString("发票云信息配置不正确，请重新引入集成密钥文件！", "002002030031764", SubSystemType.BASE));
                SaveExcuteLogObject(ctx, excuteObj);
                return value;
            }

            DynamicObject objectType = plan["FObjectTypeId"] as DynamicObject;
            // With no object type on the plan, a single space is used, so the plugin lookup then
            // matches only rows whose FOBJECTTYPEID is a single space.
            string objectTypeId = " ";
            if (objectType != null)
            {
                objectTypeId = objectType["Id"].ToString();
            }
            string taxType = plan["FTaxType"].ToString();

            Logger.Info("发票云同步", string.Format("正在同步类型为{0}，单据类型为{1}的数据", taxType, objectTypeId), true);

            string pluginRoute = string.Empty;
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, @"select FFILTERID, FISLOCK,FPLUGIN  from T_BAS_TAXADMINPLUGIN where FOBJECTTYPEID = @FOBJECTTYPEID AND FTAXTYPE = @FTAXTYPE AND FSTART = '1'",
                new List<SqlParam> {
                new SqlParam("@FOBJECTTYPEID", KDDbType.String, objectTypeId),
                new SqlParam("@FTAXTYPE", KDDbType.String, taxType)}))
            {
                // Only the first enabled plugin row for this object type and tax type is used; if
                // none matches, pluginRoute stays empty and plugin creation is expected to return
                // null.
                if (dataReader.Read())
                {
                    pluginRoute = dataReader["FPLUGIN"].ToString();
                }
            }

            AbstractTaxManagementPlugin plugin = PlugInUtil<AbstractTaxManagementPlugin>.CreatePlugIn(pluginRoute);
            string resultMessage = string.Format(ResManager.LoadKDString("解析插件{0}的结果：{1}", "002002030031712", SubSystemType.BASE), pluginRoute, (plugin == null ? ResManager.LoadKDString("解析插件失败", "002002030031713", SubSystemType.BASE) : plugin.ToString()));
            Logger.Info("发票云同步", resultMessage, true);
            if (plugin == null)
            {
                LogFailInfo(ctx, excuteObj, value, resultMessage);
                SaveExcuteLogObject(ctx, excuteObj);
                return value;
            }
            // The plugin gets the caller's context before GetData is called inside
            // GenAndSendTaxFiles.
            plugin.Context = ctx;
            GenAndSendTaxFiles(ctx, plugin, objectTypeId, taxType, plan, excuteObj, value,computeCtx);

            SaveExcuteLogObject(ctx, excuteObj);
            return value;
        }

        /// <summary>
        /// The full message goes to the log, but the stored remarks and form title are cut to 2000
        /// characters. Status "1" is the same code StaticResultMessage uses when nothing succeeded.
        /// </summary>
        private static void LogFailInfo(Context ctx, DynamicObject excuteObj, OperationResult billOperationResult, String message)
        {
            Logger.Info("发票云同步", message, true);
            message = message.Length > 2000 ? message.Substring(0, 2000) : message;
            billOperationResult.IsSuccess = false;
            billOperationResult.FormTitle = message;
            excuteObj["FExcuteStatus"] = "1";
            excuteObj["FExcuteRemarks"] = message;
        }

        private static void SaveExcuteLogObject(Context ctx, DynamicObject excuteObj)
        {
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            saveService.Save(ctx, new DynamicObject[] { excuteObj });
        }

        /// <summary>
        /// Runs in stages: build plugin arguments from the plan's org rows, call the plugin, load
        /// credentials by taxpayer number, upload each data item, remove temp files, then
        /// summarize. Each early return leaves a failure on excuteObj for SyncTax to save.
        /// </summary>
        private void GenAndSendTaxFiles(Context ctx, AbstractTaxManagementPlugin plugin, string objectTypeId, string taxType, DynamicObject plan, DynamicObject excuteObj, OperationResult billOperationResult,ComputeContext computeCtx)
        {

            GetTaxDataArgs args = new GetTaxDataArgs();
            args.TaxAdministration = new TaxAdministration
            {
                CurTaxType = taxType,
                TaxAdministrationId = Convert.ToInt64(plan["Id"]),
                ObjectType = objectTypeId
            };

            args.TaxAdministration.BisOrgTaxNumberInfos = new List<BisOrgTaxNumberInfo>();
            //明细组织
            DynamicObjectCollection orgEntry = plan["TaxOrgEntry"] as DynamicObjectCollection;
            bool emptyTaxInfo = true;//空的税务信息
            // Rows missing either an organization or a taxpayer are skipped; at least one complete
            // row is needed to continue.
            foreach (DynamicObject taxOrgRow in orgEntry)
            {
                DynamicObject taxOrg = taxOrgRow["FOrgId"] as DynamicObject;
                if (taxOrg != null)
                {
                    DynamicObject taxpayer = taxOrgRow["FTaxpayerID"] as DynamicObject;
                    if (taxpayer != null)
                    {
                        emptyTaxInfo = false;
                        TaxNumberInfo taxNumberInfo = new TaxNumberInfo();
                        taxNumberInfo.OrganizationCode = taxpayer["Number"].ToString();
                        taxNumberInfo.OrganizationName = taxpayer["Name"].ToString();
                        taxNumberInfo.TaxNumber = taxpayer["FTaxNumber"].ToString();
                        taxNumberInfo.OrgKey = Convert.ToInt64(taxpayer["FOrgKey"]);

                        args.TaxAdministration.BisOrgTaxNumberInfos.Add(new BisOrgTaxNumberInfo
                        {
                            OrgId = Convert.ToInt64(taxOrg["Id"]),
                            Org = taxOrg,
                            TaxNumberInfo = taxNumberInfo
                        });
                    }
                }
            }

            if (emptyTaxInfo)
            {
                string message = ResManager.LoadKDString("同步方案信息不全（发票云组织名称为空），无法同步，请重新配置同步方案。", "002002030031794", SubSystemType.BASE);
                LogFailInfo(ctx, excuteObj, billOperationResult, message);
                return;
            }

            Logger.Info("发票云同步", string.Format("调用插件参数args：{0}", JsonUtil.Serialize(args, true)), true);
            TaxDatas datas = null;
            // Plugin exceptions are caught and turned into a failed log entry that includes the
            // plugin type and stack trace, so one bad plugin does not abort a scheduled run.
            try
            {
                datas = plugin.GetData(args);
            }
            catch (Exception ex)
            {
                string message = string.Format(ResManager.LoadKDString("调用插件{0}异常，插件抛出异常：\t\n{1} \t\n{2}", "002002030031714", SubSystemType.BASE), plugin.GetType().FullName, ex.Message, ex.StackTrace);
                LogFailInfo(ctx, excuteObj, billOperationResult, message);
                Logger.Error("发票云同步", message, ex);
                return;
            }

            Logger.Info("发票云同步", string.Format("插件返回值：{0}", (datas == null ? "无返回值" : JsonUtil.Serialize(datas, true))), true);

            // A null result, a null list and an empty list are all treated the same: nothing to
            // sync.
            if (datas == null || datas.TaxDataList == null || datas.TaxDataList.Count == 0)
            {
                string message = ResManager.LoadKDString("没有可以同步的数据。", "002002030031715", SubSystemType.BASE);
                LogFailInfo(ctx, excuteObj, billOperationResult, message);
                return;
            }

            Dictionary<string, object> taxDic = GetTaxNumberDic(ctx);

            Logger.Info("发票云同步", string.Format("获取到税号关系taxDic：{0}", JsonUtil.Serialize(taxDic, true)), true);

            // Per-item rows are appended to this collection of the log record by SendTaxFile.
            DynamicObjectCollection excuteLogEntry = excuteObj["TaxOrgEntry"] as DynamicObjectCollection;

            int successCount = SendTaxFiles(datas, taxDic, excuteLogEntry, plugin, billOperationResult, computeCtx);

            // Runs after sending to remove any temp files that were not already deleted during
            // sending, such as items never reached after the loop stopped early.
            DeleteTaxFiles(datas);

            StaticResultMessage(excuteObj, datas, successCount, billOperationResult);

        }

        /// <summary>
        /// Deletion errors are logged and ignored so that cleanup never changes the sync result.
        /// </summary>
        private static void DeleteTaxFiles(TaxDatas datas)
        {
            foreach (TaxData data in datas.TaxDataList)
            {
                if (data != null && !string.IsNullOrWhiteSpace(data.FilePath))
                {
                    try
                    {
                        if (File.Exists(data.FilePath))
                        {
                            File.Delete(data.FilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("发票云同步", "删除文件出错！", ex); ;
                    }
                }
            }
        }

        /// <summary>
        /// Status codes: "0" when every item succeeded, "1" when none did, "2" for a partial
        /// result. Example: 5 items with 3 successes gives "2" and a message reporting 5, 3 and 2.
        /// </summary>
        private void StaticResultMessage(DynamicObject excuteObj, TaxDatas datas, int successCount, OperationResult billOperationResult)
        {
            string message = string.Empty;
            string excuteResult = "0";
            if (datas.TaxDataList.Count == 0)
            {
                excuteResult = "1";
                message = ResManager.LoadKDString("未找到需要同步的数据！", "002002030031708", SubSystemType.BASE);
            }
            else if (successCount == 0)
            {
                excuteResult = "1";
                message = string.Format(ResManager.LoadKDString("同步了{0}个，全部同步失败！", "002002030031709", SubSystemType.BASE), datas.TaxDataList.Count);
            }
            else if (datas.TaxDataList.Count == successCount)
            {
                message = string.Format(ResManager.LoadKDString("同步了{0}个，全部同步成功！", "002002030031710", SubSystemType.BASE), datas.TaxDataList.Count);
            }
            else
            {
                excuteResult = "2";
                message = string.Format(ResManager.LoadKDString("同步了{0}个，其中{1}个同步成功，{2}个同步失败！", "002002030031711", SubSystemType.BASE), datas.TaxDataList.Count, successCount, (datas.TaxDataList.Count - successCount));
            }
            excuteObj["FExcuteStatus"] = excuteResult;
            excuteObj["FExcuteRemarks"] = message;
            //业务成功标识
            bool bizSuccessFlag = excuteResult == "0"; 

            // IsSuccess is true only for status "0", so a partial sync is reported as
            // unsuccessful.
            billOperationResult.IsSuccess = bizSuccessFlag;
            billOperationResult.FormTitle = message;

            // When nothing succeeded, the form title is replaced with a message that also points
            // the user to the execution log for details.
            if (successCount == 0)
            {
                billOperationResult.FormTitle = string.Format(ResManager.LoadKDString("同步了{0}个，全部同步失败！请打开同步涉税数据执行情况查看具体执行结果。", "002002030031649", SubSystemType.BASE), datas.TaxDataList.Count);
            }
            Logger.Info("StaticResultMessage", message);
        }

        /// <summary>
        /// Creates an unsaved log record that copies the plan's identifying fields and stamps the
        /// user, method and time; SyncTax saves it after sending.
        /// </summary>
        private DynamicObject GetExcuteLogObject(Context ctx, DynamicObject plan, string excuteType)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = metaDataService.Load(ctx, "BAS_SynInvoiceExecution", true) as FormMetadata;
            BusinessInfo businessInfo = formMetadata.BusinessInfo;
            DynamicObject excuteObj = businessInfo.GetDynamicObjectType().CreateInstance() as DynamicObject;

            excuteObj["FBillNo"] = plan["BillNo"];
            excuteObj["FName"] = plan["FName"];
            excuteObj["FTaxType"] = plan["FTaxType"];

            excuteObj["FCreatorId_Id"] = ctx.UserId;
            excuteObj["FExcuteMethor"] = excuteType;
            excuteObj["FExcuteTime"] = DateTime.Now;
            excuteObj["FObjectTypeId"] = plan["FObjectTypeId"];
            excuteObj["FObjectTypeId_Id"] = plan["FObjectTypeId_Id"];

            return excuteObj;
        }

        /// <summary>
        /// Reports 10% before the loop and 90% after it; SendTaxFile fills in the range between.
        /// The loop ends early only when SendTaxFile returns false.
        /// </summary>
        private int SendTaxFiles(TaxDatas datas, Dictionary<string, object> taxDic, DynamicObjectCollection orgEntry, AbstractTaxManagementPlugin plugin, OperationResult billOperationResult,ComputeContext computeCtx)
        {

            if (computeCtx!=null)
            {
                computeCtx.Task.Progress = 10;
                computeCtx.Task.ProgressDescri = ResManager.LoadKDString("开始进行发票云同步", "002002030031788", SubSystemType.BASE);
            }
            int successCount = 0;
            foreach (TaxData data in datas.TaxDataList)
            {
                if (!SendTaxFile(datas, data, taxDic, orgEntry, plugin, billOperationResult, computeCtx, ref successCount))
                {
                    break;
                }
            }
            if (computeCtx != null)
            {
                computeCtx.Task.Progress = 90;
                computeCtx.Task.ProgressDescri = ResManager.LoadKDString("发票云同步完成", "002002030031790", SubSystemType.BASE);
            }
            return successCount;
        }

        /// <summary>
        /// Adds one result and one log entry row before any checks, so every data item leaves a
        /// record even when it fails. Returns false only when the token request throws; every other
        /// failure records a message and returns true, so the loop continues.
        /// </summary>
        private bool SendTaxFile(TaxDatas datas, TaxData data, Dictionary<string, object> taxDic, DynamicObjectCollection orgEntry, AbstractTaxManagementPlugin plugin, OperationResult billOperationResult, ComputeContext computeCtx, ref int successCount)
        {
            OperateResult operateResult = new OperateResult();
            billOperationResult.OperateResult.Add(operateResult);

            DynamicObject entryObj = orgEntry.DynamicCollectionItemPropertyType.CreateInstance() as DynamicObject;
            orgEntry.Add(entryObj);

            string message = string.Empty;
            if (data == null)
            {
                message = string.Format(ResManager.LoadKDString("插件{0}返回值存在空值！", "002002030031716", SubSystemType.BASE), plugin.GetType().FullName);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }

            byte[] contentBytes;
            if (!String.IsNullOrWhiteSpace(data.FilePath))
            {
                //调用文件路径
                try {
                    // The file is deleted right after it is read, so the bytes in memory are the
                    // only copy left for upload.
                    contentBytes = File.ReadAllBytes(data.FilePath);
                    File.Delete(data.FilePath);
                    Logger.Info("发票云同步", "文件路径：" + data.FilePath);
                }
                catch (Exception ex)
                {
                    message = string.Format(ResManager.LoadKDString("操作文件{0}时出现错误！错误信息：\t\n{1}\t\n{2} ", "002002030031717", SubSystemType.BASE), plugin.GetType().FullName,ex.Message,ex.StackTrace);
                    LogEntryInfo(entryObj, operateResult, message);
                    Logger.Error("发票云同步", message, ex);
                    return true;
                }
            }
            else
            {
                //非文件路径
                string content = SerializatonUtil.SerializeToXml<TaxData>(data);
                contentBytes = Encoding.UTF8.GetBytes(content);
            }

            if (data.BisOrgTaxNumberInfo == null || data.BisOrgTaxNumberInfo.TaxNumberInfo == null ||string.IsNullOrWhiteSpace(data.BisOrgTaxNumberInfo.TaxNumberInfo.OrganizationCode))
            {
                message = string.Format(ResManager.LoadKDString("插件{0}返回值没有纳税信息！", "002002030031718", SubSystemType.BASE), plugin.GetType().FullName);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            entryObj["FOrgId_Id"] = data.BisOrgTaxNumberInfo.OrgId;
            if(computeCtx!=null)
            {
                // Integer arithmetic maps item positions onto 10–90%. Example: 4 items, the item
                // at index 2 gives 10 + 160 / 4 = 50.
                computeCtx.Task.Progress = 10 + 80 * datas.TaxDataList.IndexOf(data) / datas.TaxDataList.Count;
                computeCtx.Task.ProgressDescri = string.Format(ResManager.LoadKDString("正在同步组织{0}的发票云信息！", "002002030031789", SubSystemType.BASE), data.BisOrgTaxNumberInfo.Org == null ? "" : data.BisOrgTaxNumberInfo.Org["Name"]);
            }

            dynamic tax;
            // taxDic is keyed by taxpayer number, and OrganizationCode was filled from the
            // taxpayer's Number when the plugin arguments were built. tax is dynamic because the
            // values are anonymous objects from GetTaxNumberDic.
            if (!taxDic.TryGetValue(data.BisOrgTaxNumberInfo.TaxNumberInfo.OrganizationCode, out tax))
            {
                message = string.Format(ResManager.LoadKDString("未找到金蝶云组织编码为{0}的税号信息！", "002002030031719", SubSystemType.BASE), data.BisOrgTaxNumberInfo.TaxNumberInfo.OrganizationCode);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            entryObj["FTaxpayerID_Id"] = tax.Id;
            string token = string.Empty;
            // A false result means the HTTP call threw; token then holds the exception text
            // instead of a response.
            bool result = GetToken(tax.ClinetId, tax.SecretText, ref token);
            if (!result)
            {
                message = string.Format(ResManager.LoadKDString("无法登录发票云，请联系系统管理员或者发票云客服。发票云返回值为：\t\n {0}", "002002030031720", SubSystemType.BASE), token);
                LogEntryInfo(entryObj, operateResult, message);
                // Returning false here stops all remaining items, since a transport failure while
                // getting a token is expected to repeat for them.
                return false;
            }
            JSONObject jsonResult = null;
            if (string.IsNullOrWhiteSpace(token))
            {
                message = string.Format(ResManager.LoadKDString("无法登录发票云，请联系系统管理员或者发票云客服。发票云返回值为空！", "002002030031721", SubSystemType.BASE), new object[0]);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            try
            {
                jsonResult = JSONObject.Parse(token);
            }
            catch
            {
                message = ResManager.LoadKDString("无法登录发票云，请联系系统管理员或者发票云客服。无法解析发票云返回值：\t\n", "002002030031722", SubSystemType.BASE) + token;
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            string description = jsonResult["description"] == null ? "" : jsonResult["description"].ToString();
            // The response is treated as success only when errcode is exactly "0000"; a missing
            // errcode key would throw here instead.
            result = jsonResult["errcode"].ToString() == "0000";
            if (!result)
            {
                message = string.Format(ResManager.LoadKDString("无法登录发票云，请联系系统管理员或者发票云客服。发票云返回值为：\t\n {0}", "002002030031720", SubSystemType.BASE), description);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            string access_token = jsonResult["access_token"].ToString();
            string sendFileResult = string.Empty;
            // EncryptKey is used as the symmetric key for this taxpayer's payload in SendFile.
            result = SendFile(contentBytes, access_token, tax.EncryptKey, ref sendFileResult);
            if (!result)
            {
                message = string.Format(ResManager.LoadKDString("无法同步数据到发票云，请联系系统管理员或者发票云客服。发票云返回值为：\t\n {0}", "002002030031723", SubSystemType.BASE), sendFileResult);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            JSONObject jsonSendFileResult = null;
            if (string.IsNullOrWhiteSpace(sendFileResult))
            {
                message = string.Format(ResManager.LoadKDString("无法同步数据到发票云，请联系系统管理员或者发票云客服。发票云返回值为空！", "002002030031724", SubSystemType.BASE), new object[0]);
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            try
            {
                jsonSendFileResult = JSONObject.Parse(sendFileResult);
            }
            catch
            {
                message = ResManager.LoadKDString("无法同步数据到发票云，请联系系统管理员或者发票云客服。无法解析发票云返回值：\t\n", "002002030031725", SubSystemType.BASE) + sendFileResult;
                LogEntryInfo(entryObj, operateResult, message);
                return true;
            }
            description = jsonSendFileResult["description"] == null ? "" : jsonSendFileResult["description"].ToString();
            result = jsonSendFileResult["errcode"].ToString() == "0000";
            // Only here is successCount incremented and the entry marked with success status "1".
            if (result)
            {
                successCount++;
                LogEntryInfo(entryObj, operateResult, ResManager.LoadKDString("同步成功！", "002002030031726", SubSystemType.BASE), true);
            }
            else
            {
                message = string.Format(ResManager.LoadKDString("无法同步数据到发票云，请联系系统管理员或者发票云客服。发票云返回值为：\t\n {0}", "002002030031723", SubSystemType.BASE), description);
                LogEntryInfo(entryObj, operateResult, message);
            }
            return true;
        }

        /// <summary>
        /// Entry Status is "1" on success and "2" on failure; the full message is logged, but the
        /// stored copy is cut to 2000 characters.
        /// </summary>
        private void LogEntryInfo(DynamicObject entryObj, OperateResult operateResult, string message, bool isSuccess = false)
        {
            Logger.Info("发票云同步", message, true);
            message = message.Length > 2000 ? message.Substring(0, 2000) : message;
            entryObj["Status"] = isSuccess ? "1" : "2";
            entryObj["FMessage"] = message;
            operateResult.Message = message;
            operateResult.SuccessStatus = isSuccess;
        }

        /// <summary>
        /// Loads every tax number record with an empty filter through the view cache. Later records
        /// with the same Number overwrite earlier ones.
        /// </summary>
        private Dictionary<string, object> GetTaxNumberDic(Context ctx)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            List<SelectorItemInfo> selectors = new List<SelectorItemInfo>();
            selectors.Add(new SelectorItemInfo("FNumber"));
            selectors.Add(new SelectorItemInfo("FClientId"));
            selectors.Add(new SelectorItemInfo("FSecretText"));
            selectors.Add(new SelectorItemInfo("FEncryptKey"));
            OQLFilter filter = new OQLFilter();

            IViewService viewService = ServiceHelper.GetService<IViewService>();

            DynamicObject[] taxes = viewService.LoadFromCache(ctx, "BAS_TaxNumber", selectors, filter);
            foreach (DynamicObject tax in taxes)
            {
                var value = new
                {
                    ClinetId = tax["FClientId"].ToString(),
                    SecretText = tax["FSecretText"].ToString(),
                    EncryptKey = tax["FEncryptKey"].ToString(),
                    Id = tax["Id"].ToString()
                };
                // Values are anonymous objects whose property names, including ClinetId, must
                // match the dynamic member access in SendTaxFile.
                dic[tax["Number"].ToString()] = value;
            }
            return dic;
        }

        /// <summary>
        /// Compresses the payload, encrypts it with Rijndael in ECB mode with PKCS7 padding, and
        /// posts it as raw bytes with the access token in the query string. Returns false only when
        /// the HTTP call throws.
        /// </summary>
        private bool SendFile(byte[] bytes, string token, string password, ref string jResult)
        {
            string url = "taxaction/collection/bill/file/upload?access_token=";
            KDZipLib myZip = new KDZipLib();
            byte[] zipBytes = myZip.Zip(bytes);

            byte[] byteMW = Encoding.UTF8.GetBytes(password);
            System.Security.Cryptography.RijndaelManaged rijndaelCipher = new System.Security.Cryptography.RijndaelManaged();
            // The key is the UTF-8 bytes of the password, which must come to 16, 24 or 32 bytes.
            // Otherwise this assignment throws outside the try below, and the exception reaches
            // the caller.
            rijndaelCipher.Key = byteMW;
            rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.ECB;
            rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            System.Security.Cryptography.ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] resultBytes = transform.TransformFinalBlock(zipBytes, 0, zipBytes.Length);

            string realUrl = KDConfiguration.Current.InvoiceCloudAPIUrl + url + token;

            // The logged URL leaves out the access token appended to realUrl.
            Logger.Info("发票云同步", "发送税务文件url:" + KDConfiguration.Current.InvoiceCloudAPIUrl + url, true);
            Logger.Info("发票云同步", "发送税务文件contentLenth:" + resultBytes.Length, true);
            try
            {
                jResult = RequestUtility.HttpPost(realUrl, resultBytes, "application/octet-stream;", 0);
                Logger.Info("发票云同步", string.Format("发送税务文件,结果：{0}", jResult), true);
            }
            catch (Exception ex)
            {
                jResult = ex.Message + " \t\n " + ex.StackTrace;
                Logger.Error("发票云同步", "发送税务文件出错", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Signs the request with lowercase hex MD5 of client ID + secret + Unix seconds. Example:
        /// 12,345,678 ms becomes timestamp 12,345. Returns true whenever the HTTP call completes,
        /// leaving the response body for the caller to parse.
        /// </summary>
        private bool GetToken(string clientId, string clientSec, ref string returnValue)
        {
            //接口地址
            string url = "base/oauth/token";
            long timestamp = DateTimeFormatUtils.CurrentTimeMillis() / 1000;

            //获取签名认证数据
            string sign = FormsAuthentication.HashPasswordForStoringInConfigFile(string.Format("{0}{1}{2}", clientId, clientSec, timestamp), "MD5").ToLowerInvariant();

            //构造接口数据（JSON格式）
            string content = @"{" + string.Format(@"""client_id"":""{0}"",""sign"":""{1}"",""timestamp"":{2}", clientId, sign, timestamp) + @"}";

            string realUrl = KDConfiguration.Current.InvoiceCloudAPIUrl + url;

            Logger.Info("发票云同步", "获取到税号url:" + realUrl, true);
            Logger.Info("发票云同步", "获取到税号content:" + content, true);

            //调用接口获取结果
            try
            {
                returnValue = RequestUtility.HttpPost(realUrl, Encoding.UTF8.GetBytes(content), "application/json", 0);
                Logger.Info("发票云同步", "获取Token完成", true);
            }
            catch (Exception ex)
            {
                returnValue = ex.Message + " \t\n " + ex.StackTrace;
                Logger.Error("发票云同步", "获取发票云登录凭证出错", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills a buffer of maxlength bytes from the stream, looping while the last read returned
        /// some bytes but fewer than the buffer size. The whole buffer is then decoded, whatever
        /// number of bytes was read.
        /// </summary>
        private static string GetDataPagin(Stream stream, long maxlength, Encoding encoding)
        {
            Byte[] Datas = new Byte[maxlength];

            int len = stream.Read(Datas, 0, Datas.Length);
            int lenTotal = len;

            while (len > 0 && len < Datas.Length)
            {
                len = stream.Read(Datas, lenTotal, Datas.Length - lenTotal);
                lenTotal += len;
            }

            return encoding.GetString(Datas);
        }

        /// <summary>
        /// Builds the in-memory table whose name and columns BatchSqlParam uses for the update: FID
        /// as Int64 for the WHERE clause and the execution-time field as DateTime for the SET
        /// clause.
        /// </summary>
        private DataTable PrepareDataTable(string excuteTimeField)
        {
            DataTable table = new DataTable("T_BAS_TAXADMINISTRATION");
            DataColumn col = new DataColumn();
            col.DataType = System.Type.GetType("System.Int64");
            col.ColumnName = "FID";
            table.Columns.Add(col);
            col = new DataColumn();
            col.DataType = System.Type.GetType("System.DateTime");
            col.ColumnName = excuteTimeField;
            table.Columns.Add(col);
            return table;
        }

        /// <summary>
        /// Runs the queued manual task on the compute runner; the plan comes from the "syncPlan"
        /// property set in ManualSyncTax.
        /// </summary>
        public void Execute(ComputeContext ctx)
        {
            ctx.Task.Progress = 0;
            object data;
            if (ctx.Task.Properties.TryGetValue("syncPlan", out data))
            {
                try
                {
                    // Passing the compute context lets SendTaxFiles report progress while items
                    // are uploaded.
                    IOperationResult result = SyncTax(ctx.Task.BOSContext, data as DynamicObject, "M", ctx);
                    ctx.Task.ProgressDescri = result.FormTitle;
                    Logger.Info("ctx.Task.ProgressDescri", ctx.Task.ProgressDescri);
                }
                catch (Exception ex)
                {
                    // Exceptions that escape SyncTax are reported through the task description
                    // rather than rethrown.
                    ctx.Task.ProgressDescri = ex.Message + "\t\n" + ex.StackTrace;
                }
            }
            else
            {
                // A task without a plan is marked complete immediately with nothing to do.
                ctx.Task.Progress = 100;
            }

        }
    }
}
