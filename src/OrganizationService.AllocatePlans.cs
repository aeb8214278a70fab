/*
 * Runs automatic allocation plans, which push base data from a creating organization to a target
 * organization. It also re-sends allocation details that are stuck in pending status and notifies
 * users through the message center. A plan reaches AllocatePlan from a schedule through Run, or
 * from a compute task through ExcuteAutoAllocatePlan. AllocatePlan loads every enabled allocation
 * scheme grouped by base-data form id, then calls AllocateSolution for each checked plan row that
 * has matching schemes. The retry path reads pending log details into one parameter object per log
 * and passes each one to SyncFailData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Computing;


namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 业务组织自动分配
    /// </summary>
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {

        /// <summary>
        /// 发送平台消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="success"></param>
        /// <param name="formName"></param>
        private void SendMessage(Context ctx,
            bool success, string formName, string solutionName, string allocateLogId)
        {
            // Any failure while reading the parameter, building the text or sending is caught
            // below and only logged, so SendMessage never throws back into the allocation run.
            try
            {
                IUserParameterService userParameter = Kingdee.BOS.Contracts.ServiceFactory.GetService<IUserParameterService>(ctx);
                // Loads the JSON stored under this parameter key with user id -1. A
                // closeAutoAllocateMessage flag that is true suppresses the message, and a missing
                // flag defaults to false.
                var jsonStr = userParameter.Load(ctx, "AutoAllocLogBackupCount", -1L, "");
                if (!string.IsNullOrEmpty(jsonStr))
                {
                    var jobj = JSONObject.Parse(jsonStr);
                    if (jobj != null)
                    {
                        bool closeAutoAllocateMessage;
                        jobj.TryGetValue("closeAutoAllocateMessage", false, out closeAutoAllocateMessage);
                        if (closeAutoAllocateMessage)
                        {
                            // 关闭自动发送自动分配消息
                            return;
                        }
                    }
                }

                // The receivers go through a HashSet, so when the current user is the
                // administrator only one id is sent. The log id is the link key of the message.
                SimpleTextMessageSendInfo messageInfo = new SimpleTextMessageSendInfo()
                {
                    MsgSettingId = "62ec8332e678e8",
                    LinkPKId = allocateLogId,
                    MsgType = 1, // 消息只有一个消息类型，默认为普通消息
                    Level = 1, // 消息分三个级别，1普通消息，2重要消息，3紧急消息，默认为普通消息
                    SenderId = ctx.UserId,
                    Channels = new List<int>() { 1 }.ToArray(), // Channels是一个数字数组，因为消息可以发送到多个渠道
                    ReceiverIds = new HashSet<long>() { ctx.UserId, FormConst.AdministratorID }.ToArray(), // ReceiverIds是需要接收的人，这里可以传入用户Id或角色Id
                    SourceNumber = "SYS_XXLY01"
                };
                
                messageInfo.Title = string.Format(ResManager.LoadKDString( "自动分配方案【{0}】操作完成", "002002000020775",
                    SubSystemType.BOS, new object[0]), solutionName);
                // The localized success or failure word fills placeholder {1} of the content, and
                // formName fills both {0} slots.
                string suscessCN = string.Empty;
                if (success)
                {
                    suscessCN = ResManager.LoadKDString("成功", "002011030004993", SubSystemType.BOS, new object[0]);
                }
                else
                {
                    suscessCN = ResManager.LoadKDString("失败", "002011030004996", SubSystemType.BOS, new object[0]);
                }

                string content = string.Format(ResManager.LoadKDString("{0}分配{1}。如要查看分配日志管理员请到【系统管理-组织机构-分配执行情况列表】查看，操作用户请到【{0}列表-业务操作-分配日志查询】查看。",
                    "002002000020776", SubSystemType.BOS, new object[0]), formName, suscessCN);
                messageInfo.Content = content;
                //消息中心发送消息
                var msgService = Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx);

                // 异步发送单据
                msgService.AsyncSendSimpleTextMessage(ctx, messageInfo);
            }
            catch (Exception ex)
            {
                Logger.Error("App.Core.OrganizationService", "自动分配方案操作，发送结果消息发生错误：" + ex.Message, ex);
            }
        }
     
        /// <summary>
        /// 剔除已存在数据
        /// </summary>
        /// <param name="bosCtx"></param>
        /// <param name="rootEntity"></param>
        /// <param name="businessInfo"></param>
        /// <param name="baseDataForm"></param>
        /// <param name="useOrgFieldName"></param>
        /// <param name="createOrgId"></param>
        /// <param name="allocateOrgID"></param>
        /// <param name="pks"></param>
        private static void FilterOutAllocatedDatas(Context bosCtx, Entity rootEntity,
            BusinessInfo businessInfo, Form baseDataForm,
            string useOrgFieldName, long createOrgId, long allocateOrgID, List<object> pks)
        {
            // Narrows pks in place to the ids that still need allocation. An id is dropped when it
            // is a row of the creating organization whose master id already has a row used by the
            // target organization. Example: input [10, 11], where 11 belongs to the creating
            // organization and its master already has a target-organization row; pks ends as [10].
            string batchString;
            List<SqlParam> sqlParams = new List<SqlParam>();
            // String keys use a nested join. It first collects the master ids of the input rows,
            // keeps those that already have a row in the target organization, and then finds the
            // creating-organization rows of those masters. The outer left join with "is null"
            // keeps only input ids outside that set.
            if (baseDataForm.PkFieldType == EnumPkFieldType.String)
            {
                // This select lists every input id from the split table. The cardinality hint is
                // set to the input count.
                var tableSql =
                    $" select /*+ cardinality(T0 {pks.Count})*/ T0.FID  from table(fn_StrSplit({"@mainIDS"},',',{2})) T0 ";
                batchString = tableSql + " left join (select T0.{1} from {0} T0 inner join (" +
                              "select T0.{2} from {0} T0 inner join (SELECT T1.{2} FROM TABLE(fn_StrSplit(@IDS,',',2)) T0  inner join {0} T1" +
                              " on T0.FID = T1.{1}) T1 on T0.{2} = T1.{2} where T0.{3} = @FUseOrgId" +
                              " ) T1 on T0.{2} = T1.{2} where T0.{3} = @FCreateOrgId) T1 on T0.FID = T1.{1} where T1.{1} is null ";
                // The same id array is bound twice because the string-key query reads the ids in
                // two places, as @mainIDS and @IDS.
                sqlParams.Add(new SqlParam("@mainIDS", KDDbType.udt_varchartable, pks.ToArray()));
                sqlParams.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, pks.ToArray()));
            }
            else
            {
                var tableSql =
                    $" select /*+ cardinality(T0 {pks.Count})*/ T0.FID  from table(fn_StrSplit({"@mainIDS"},',',{1})) T0 ";
                // Integer keys use two left joins. T1 is the input row in the creating
                // organization, and T2 is a row of the same master in the target organization. An
                // id survives when either row is missing. This branch names the FUSEORGID column
                // directly and does not use useOrgFieldName.
                batchString = tableSql + @" LEFT JOIN {0}  T1  ON T1.FUSEORGID = @FCreateOrgId AND T1.{1} = T0.FID
                                            LEFT JOIN {0}  T2  ON T2.FUSEORGID = @FUseOrgId AND T2.{2} = T1.{2}
                                            WHERE T2.{1} is  null OR T1.{1} IS NULL";
                sqlParams.Add(new SqlParam("@mainIDS", KDDbType.udt_inttable, pks.ToArray()));
            }

            // Placeholders for the string.Format below are {0} table name, {1} primary key column,
            // {2} master key column and {3} use-organization column. The use-organization column
            // is empty when the field is not found, and only the string-key query reads {3}.
            sqlParams.Add(new SqlParam("@FUseOrgId", KDDbType.Int64, allocateOrgID));
            sqlParams.Add(new SqlParam("@FCreateOrgId", KDDbType.Int64, createOrgId));
            // 使用组织的fieldName
            var field = businessInfo.GetField(useOrgFieldName);

            //基础资料ID 使用组织ID
            var sql = string.Format(batchString, rootEntity.TableName, baseDataForm.PkFieldName,
                baseDataForm.MasterPKFieldName, field == null ? "" : field.FieldName);
            using (var reader = DBUtils.ExecuteReader(bosCtx, sql, sqlParams))
            {
                // The caller's list is cleared before the results are read, so it holds exactly
                // the surviving ids afterwards and is empty when every id is filtered out.
                pks.Clear();
                while (reader.Read())
                {
                    pks.Add(reader[0]);
                }
            }
        }

        /// <summary>
        /// 执行方案
        /// </summary>
        /// <param name="planDObj"></param>
        /// <param name="bosCtx"></param>
        private void AllocatePlan(Kingdee.BOS.Computing.ComputeContext ctx, DynamicObject planDObj, Context bosCtx, bool isAutoRuning)
        {
            // 运行状态为非运行中，则不可用分配
            var runStatus = planDObj["Status"] as string;
            // Only a plan whose Status is "R" is run. Any other value returns without touching its
            // schemes.
            if (runStatus != "R")
            {
                return;
            }

            // Schemes are loaded once per plan run and looked up by the base-data form id of each
            // plan row.
            var allocateSolutions = GetAllEnableAllocateSchemes(bosCtx);
            var seqs = planDObj["BaseAllocateSeq"] as DynamicObjectCollection;
            foreach (DynamicObject item in seqs)
            {
                // 基础资料元数据Id
                string seqBaseId = item["SeqBaseID_Id"] as string;
                // 基础资料方案
                bool isCheckScheme = Convert.ToBoolean(item["CheckBaseInfo"]);
                // Plan rows whose CheckBaseInfo is not set are skipped, as are rows with no
                // enabled scheme for their form.
                if (isCheckScheme == false)
                {
                    continue;
                }

                // 没有可分配的方案
                if (!allocateSolutions.TryGetValue(seqBaseId, out List<DynamicObject> allocateSolutionArr))
                {
                    continue;
                }

                // 遍历该基础资料的方案，可能存在多个
                foreach (DynamicObject allocateSolution in allocateSolutionArr)
                {
                    // A form can have several schemes, and each one with ISINCLUDEPLANE set runs
                    // in turn. Schemes without the flag are logged and skipped.
                    if ((bool)allocateSolution["ISINCLUDEPLANE"])
                    {
                        // Passes the scheme's AutoALLOCATINFO collection and the caller's
                        // isAutoRuning flag through to AllocateSolution unchanged.
                        AllocateSolution(ctx, seqBaseId, planDObj, allocateSolution,
                            allocateSolution["AutoALLOCATINFO"] as DynamicObjectCollection, bosCtx, isAutoRuning);
                    }
                    else
                    {
                        Logger.Info("Auto allocate","this allocate solution ["+allocateSolution["Id"]+"] not in this plane");
                    }
                }
            }
        }

        /// <summary>
        /// 获取所有启用的分配方案
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<DynamicObject>> GetAllEnableAllocateSchemes(Context ctx)
        {
            Dictionary<string, List<DynamicObject>> res = new Dictionary<string, List<DynamicObject>>();
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            var selectors = new List<SelectorItemInfo>()
            {
                new SelectorItemInfo("FObjectTypeID"),
                new SelectorItemInfo("FNumber"),
                new SelectorItemInfo("FLName"),
                new SelectorItemInfo("FCreaterId"),
                new SelectorItemInfo("FCreateOrgID"),
                new SelectorItemInfo("FAllocateOrgID"),
                new SelectorItemInfo("FAutoFilterID"),
                new SelectorItemInfo("FISINCLUDEPLANE"), // 是否分配计划
                new SelectorItemInfo("FAutoSubmit"), // 分配是否提交
            };
            // Restricts the query to schemes with FSchemeStatus '0', FRunStatus 'R' and
            // FISINCLUDEPLANE '1'.
            var filterString = new OQLFilter()
            {
                new OQLFilterHeadEntityItem()
                {
                    EntityKey = "FBillHead",
                    FilterString =  " FSchemeStatus = '0' AND  FRunStatus = 'R' AND FISINCLUDEPLANE='1' "
                }
            };
            DynamicObject[] allocateDataObj = viewService.Load(ctx, "ORG_AutoAllocInfo",
                selectors, filterString);
            // Groups the schemes by ObjectTypeID_Id. Example: two schemes for one form and one
            // scheme for another give two keys, with lists of two and one.
            foreach (var dObj in allocateDataObj)
            {
                var seqBaseId = dObj["ObjectTypeID_Id"] as string;
                if (!res.TryGetValue(seqBaseId, out List<DynamicObject> innerList))
                {
                    innerList = new List<DynamicObject>();
                    innerList.Add(dObj);
                    res.Add(seqBaseId, innerList);
                }
                else
                {
                    innerList.Add(dObj);
                    res[seqBaseId] = innerList;
                };
            }
            return res;
        }

        /// <summary>
        /// 自动分配任务逻辑
        /// </summary>
        private void ExcuteAutoAllocatePlan(Kingdee.BOS.Computing.ComputeContext ctx)
        {
            // 将数据存储在settings, 不在使用context.
            object para;
            // The plan object is read from the task properties. When the property is missing or
            // null, the task is cancelled and nothing runs. A plan run this way passes
            // isAutoRuning as false.
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out para) || para == null)
            {
                ctx.CancelTask();
                return;
            }
            AllocatePlan(ctx, para as DynamicObject, ctx.Task.BOSContext, false);
        }

        /// <summary>
        /// 定时任务
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="schedule"></param>
        public void Run(Context ctx, Schedule schedule)
        {
            Logger.Info("Multi-Org", "run function had running");
            // The plan id is the schedule id with its prefix removed. For example,
            // "ORG_AUTOALLOCATEPLAN_1001" gives "1001", which LoadSingle then loads as a plan of
            // form ORG_AUTOALLOCATEPLAN.
            object FID = schedule.ScheduleId.Replace("ORG_AUTOALLOCATEPLAN_", "");
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            //获取单据元数据
            var formdata = metaService.Load(ctx, "ORG_AUTOALLOCATEPLAN", true) as FormMetadata;
            //自动分配单
            var planDObj = viewService.LoadSingle(ctx, FID, formdata.BusinessInfo.GetDynamicObjectType());
            // A scheduled run has no compute context, so null is passed and isAutoRuning is true.
            AllocatePlan(null, planDObj, ctx, true);
        }

        /// <summary>
        /// 同步失败数据
        /// </summary>
        /// <param name="ctx"></param>
        private void SyncFailDatas(Context ctx)
        {
            // Selects logs whose run status is 'I' and whose FSYNCTIME is more than 60 minutes
            // old; in SQL Server, datediff unit n counts minutes. Their details with status 'I'
            // are joined in. Because the join is a left join, a log with no such details yields
            // one row with null detail columns, and the shared reader skips that row.
            string sql = @"select T0.FID, FDETAILOBJECTID, FOBJECTTYPEID, FEXCUTETYPE, FSYNCTIME, FSYNCCOUNT, FUSEDTIME "+
                         " from T_ORG_AUTOALLOCLOGINFO T0 left join T_ORG_AUTOALLOCLOGDETAIL T1 on T0.FID = T1.FID and T1.FDETAILSTATUS = 'I' where T0.FRUNSTATUS = 'I' and datediff(n, FSYNCTIME, GETDATE()) > 60";
            SyncFailDatas(ctx, sql);
        }

        /// <summary>
        /// 同步失败数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public bool SyncSingleFailData(Context ctx, long logId)
        {
            // Hands the single log id to SubmitBackAppTest and returns true whatever that call
            // does.
            this.SubmitBackAppTest(ctx, logId, "同步数据", syncFailInfos, "");
            return true;
        }

        /// <summary>
        /// 同步失败数据
        /// </summary>
        /// <param name="ctx"></param>
        private void SyncFailData(ComputeContext ctx)
        {
            object para;
            // In this task the property holds a log id, not a plan. A missing or null value
            // cancels the task.
            if (!ctx.Task.Properties.TryGetValue("AutoAllocate", out para) || para == null)
            {
                ctx.CancelTask();
                return;
            }
            // Targets one log with no run-status or time filter. The id is converted to Int64
            // before it is concatenated, so a non-numeric value throws before any query runs.
            string sql = @"select T0.FID, FDETAILOBJECTID, FOBJECTTYPEID, FEXCUTETYPE, FSYNCTIME, FSYNCCOUNT, FUSEDTIME " +
                        " from T_ORG_AUTOALLOCLOGINFO T0 left join T_ORG_AUTOALLOCLOGDETAIL T1 on T0.FID = T1.FID and T1.FDETAILSTATUS = 'I' where T0.FID = " + Convert.ToInt64(para);
            SyncFailDatas(ctx.Task.BOSContext, sql);
        }
        /// <summary>
        /// 同步失败数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sql"></param>
        private bool SyncFailDatas(Context ctx, string sql)
        {
            // res collects the pending detail ids per log id. executeParams holds one parameter
            // object per log, in the order each log first appears.
            Dictionary<long, List<string>> res = new Dictionary<long, List<string>>();
            List<object> executeParams = new List<object>();
            using (var reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    var logId = Convert.ToInt64(reader["FID"]);
                    // Rows without a detail id or form id are ignored. A log whose rows are all
                    // like this gets no parameter object.
                    if (reader["FDETAILOBJECTID"] != null && reader["FDETAILOBJECTID"] != DBNull.Value &&
                        reader["FOBJECTTYPEID"] != null && reader["FOBJECTTYPEID"] != DBNull.Value)
                    {
                        string masterId = reader["FDETAILOBJECTID"].ToString();
                        // The first row of a log creates its id list and records that log's form
                        // id, sync type, last sync time, sync count and start time. Later rows
                        // only add ids. Example: rows (5, A), (5, B) and (7, C) give log 5 with
                        // [A, B] and log 7 with [C].
                        if (!res.TryGetValue(logId, out List<string> masterIds))
                        {
                            masterIds = new List<string>();
                            res.Add(logId, masterIds);
                            masterIds.Add(masterId);

                            var formId = reader["FOBJECTTYPEID"].ToString();
                            var exectType = reader["FEXCUTETYPE"].ToString();
                            // A null FSYNCTIME becomes the current time and a null FUSEDTIME
                            // becomes DateTime.MinValue. FSYNCCOUNT is converted with no null
                            // check.
                            DateTime lastSyncTime = reader["FSYNCTIME"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(reader["FSYNCTIME"]);
                            DateTime? startTime = reader["FUSEDTIME"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["FUSEDTIME"]);
                            int syncCount = Convert.ToInt32(reader["FSYNCCOUNT"]);
                            // The anonymous object holds the same list instance that is stored in
                            // res, so ids added by later rows of this log appear in its Ids.
                            executeParams.Add(new
                            {
                                LogId = logId,
                                Ids = masterIds,
                                FormId = formId,
                                SyncType = exectType,
                                LastSyncTime = lastSyncTime,
                                SyncCount = syncCount,
                                StartTime = startTime,
                            });
                        }
                        else
                        {
                            masterIds.Add(masterId);
                        }
                    }
                }
            }
            Logger.Info("同步数据数量", executeParams.Count.ToString());
            // Returns false when no log had a usable pending detail, and nothing is dispatched.
            if (executeParams.Count == 0)
            {
                return false;
            }
            foreach (var param in executeParams)
            {
                // Each log's parameters go one at a time to the SyncFailData overload that takes a
                // Context and an object. The method returns true once all of them are dispatched.
                SyncFailData(ctx, param);
            }
            return true;
        }
    }
}
