/*
 * Propagates changes made to organization-allocated base data from the source records to the
 * copies held by target organizations. UpdateAllocateTable and UpdateAllocateTablePart load the
 * saved records and query T_ORG_BASEDATAALLOCATEENTRY for source-to-destination pairs. They open
 * an allocation log and pass the pairs in batches of 100 to UpdateDestOrgData. That method repairs
 * missing entry mappings, copies every field the control policy leaves unlocked through a
 * ValueSetter, saves the destinations in one transaction together with the entry master-id
 * updates, and writes per-record results to the log. Failures are counted per batch, and a
 * completion message goes to the user and the administrator.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.MessageCenter.Contracts;
using Kingdee.BOS.MessageCenter.Model;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.BaseService
{
    /// <summary>
    /// The private fields are rewritten by every UpdateDestOrgData call and read by the repair and
    /// batch-update helpers that it calls, so those helpers only work inside that call.
    /// </summary>
    public class SyncAllocateInfo
    {
        private const string BaseDataSync = "BaseDataSync";
        private const string insertBasedataAllocate = @" insert into {0} (FENTRYID, FPKID, FSOURCEID, FDESTID) values (@FENTRYID, @FPKID, @FSOURCEID, @FDESTID)";
        private const string updateBasedataAllocate = @" update {0} set FHeadSourceId = FSourceId where FFormId = @FFormId AND EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS, ',',2)) B WHERE B.FID=FSourceId) ";
        /// <summary>
        /// Master-id column name of the form; the batch entry updates write the source entry id
        /// into this column.
        /// </summary>
        private string _mastIdFieldName;
        /// <summary>
        /// Primary-key column name of the form, assigned together with the other fields at the
        /// start of each batch's save preparation.
        /// </summary>
        private string _pkIdFieldName;
        /// <summary>
        /// True when the form's primary key is a string; it selects string or long DataTable
        /// columns and AnsiString or Int64 parameters in the entry master-id update.
        /// </summary>
        private bool _isString;
        /// <summary>
        /// Set by RepairAllocationData when any destination in a batch needed its entry mapping
        /// rebuilt; UpdateDestOrgData then runs updateBasedataAllocate for that batch's sources.
        /// </summary>
        private bool _isRepaired;
        /// <summary>
        /// 获取需要进行同步的分配数据
        /// </summary>
        /// <param name="form"></param>
        /// <param name="businessInfo"></param>
        /// <param name="dataEntitys">源组织修改的数据库记录</param>
        /// <returns></returns>
        private DataRow[] GetAllocateRows(Form form, BusinessInfo businessInfo, DynamicObject[] dataEntitys, Context ctx)
        {
            // Finds every allocation row whose source shares a master id with the given records:
            // the records' master ids are collected, and the nested query turns them back into
            // root-table primary keys before matching FSourceId.
            string sourceTable = businessInfo.RootTable.Entity.TableName; // 当前单据主表名
            string pkFieldName = businessInfo.GetForm().PkFieldName; // 主键字段Key
            string masterFieldName = businessInfo.GetForm().MasterPKFieldName;
            string[] sourceBillIDs = new string[dataEntitys.Length];
            for (int i = 0; i < dataEntitys.Length; i++)
            {
                // A record with no msterID value contributes an empty string, so the array keeps
                // one slot per loaded record before duplicates are removed.
                sourceBillIDs[i] = dataEntitys[i]["msterID"] == null ? "" : dataEntitys[i]["msterID"].ToString();
            }
            // Distinct collapses records that share a master: three loaded records that all carry
            // master 100 produce the single id "100".
            sourceBillIDs = sourceBillIDs.Distinct().ToArray();
            List<DataRow> rows = new List<DataRow>();
            // This is empty only when no records were loaded, because a missing master id still
            // leaves an empty-string entry.
            if (sourceBillIDs.Count() == 0)
            {
                return rows.ToArray();
            }
            List<SqlParam> paramObj = new List<SqlParam>();
            // @IDS is a table-valued parameter; GetSqlWithCardinality builds the subquery that
            // reads it, and 2 is the same index GetAllocateControlAll passes for string keys.
            paramObj.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, sourceBillIDs));
            paramObj.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, form.Id)); // 这里的FormId是不会被修改的，所以可以使用当前FormId来替代，
            // TO_CHAR turns the root-table primary key into text so it can be compared with
            // FSourceId. The table and column names are formatted in from metadata, and only the
            // ids and the form id are bound as parameters.
            string sql = string.Format(@"SELECT FEntryId,FSourceId,FDestId, FHeadSourceId 
                                                FROM {0} T0 
                                                WHERE FFORMID = @FFORMID
                                                AND T0.FSourceId IN (
                                                                        SELECT TO_CHAR(T1.{2}) 
                                                                        FROM {1} T1 
                                                                        WHERE T1.{3} in ( " + StringUtils.GetSqlWithCardinality(sourceBillIDs.Count(), "@IDS", 2, false) + @")        
                                                                    ) "
                                                , "T_ORG_BASEDATAALLOCATEENTRY", sourceTable, pkFieldName, masterFieldName);
            // Only the first result table is read. Its rows keep the FEntryId, FSourceId, FDestId
            // and FHeadSourceId columns, and UpdateDestOrgData reads them by those names.
            DataRow[] dataRow = DBUtils.ExecuteDataSet(ctx, sql, paramObj).Tables[0].Rows.ToArray<DataRow>();
            return dataRow;
        }

        /// <summary>
        /// 同步分配数据
        /// </summary>
        /// <param name="ids">保存时ids</param>
        /// <param name="formId">实体标识</param>
        /// <param name="ctx">上下文</param>
        /// <param name="reStartTime">再次进行同步的时间</param>
        /// <param name="syncCount">要同步的总数</param>
        /// <param name="allocateId">同步id，但同步分配进行分批时 要用同一id</param>
        /// <param name="usedTime">用来两次查询的时间差</param>
        public void UpdateAllocateTable(object[] ids, string formId, Context ctx, DateTime reStartTime, int syncCount = 0, long allocateId = 0, DateTime? usedTime = null)
        {
            // An empty id array ends the call before any metadata is loaded, so nothing is logged
            // or messaged.
            if (ids.Length <= 0)
            {
                return;
            }
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            // The form metadata supplies the root table, the key and organization field names, and
            // the control strategy used in every later step.
            FormMetadata metadata = (FormMetadata)reader.Load(formId, true);
            BusinessInfo businessInfo = metadata.BusinessInfo;
            //判断控制策略
            Form form = businessInfo.GetForm();
            // Only forms whose strategy passes CheckOrgSeprStrategyType have allocated copies to
            // update. Other forms return without a log entry or a message.
            if (!BaseDataField.CheckOrgSeprStrategyType(form.StrategyType.ToString()))
            {
                return;
            }
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            // These records supply the master ids for the allocation query, and the first one's
            // Name is used in the result message.
            DynamicObject[] objs = dataReader.Load(ids.ToArray(), businessInfo.GetDynamicObjectType());//目标组织的单据
            ////获取需要分配的记录
            DataRow[] rows = GetAllocateRows(form, businessInfo, objs, ctx);
            // When no allocation rows are found, the call ends here with no log entry and no
            // message.
            if (rows.Length <= 0)
            {
                return;
            }

            // A caller that passes a nonzero allocateId continues an existing log, so several
            // calls can report under one id. Otherwise a new log entry is created from the rows,
            // passing "2".
            if (allocateId == 0)
            {
                allocateId = AllocateLogger.LogResult(ctx, businessInfo.GetForm().Id, rows, businessInfo, "2");
            }
            // syncCount becomes the number of rows found here, whatever value the caller passed
            // in.
            syncCount = rows.Length;
            // If LogResult returned 0 there is no log to update, so the sync stops before touching
            // any destination.
            if (allocateId == 0)
            {
                return;
            }
            // curIndex counts the rows handed to batches so far. It goes to UpdateDestOrgData with
            // each batch and equals rows.Length once the loop ends.
            int curIndex = 0;
            Logger.Info("同步分配数据", "开始同步:" + syncCount + "条");
            List<DataRow> rowlist = new List<DataRow>();
            int failCount = 0;
            IOperationResult preResult = null;
            foreach (DataRow rowItem in rows)
            {
                curIndex++;
                rowlist.Add(rowItem);
                // Rows are flushed in batches of 100. For 250 rows, batches are sent at curIndex
                // 100 and 200, and the remaining 50 go out after the loop with curIndex 250.
                if (rowlist.Count >= 100)
                {
                    Logger.Info("同步分配数据", "正在同步:第" + curIndex + "条");
                    // UpdateDestOrgData reloads the form metadata and both sides' records for
                    // every batch, so each call handles at most 100 allocation rows.
                    UpdateDestOrgData(formId, rowlist.ToArray(), ctx, allocateId, reStartTime, syncCount, usedTime, curIndex, ref preResult);
                    // preResult is read right after each call; if UpdateDestOrgData returns early
                    // without saving it stays null and GetFailCountFromResult counts no failures.
                    failCount += GetFailCountFromResult(preResult);
                    // The reset keeps one batch's failures from being counted again by the next
                    // batch.
                    preResult = null;
                    rowlist.Clear();
                }
            }
            // The leftover rows form the final batch: fewer than 100 of them, or all rows when
            // fewer than 100 were found.
            if (rowlist.Count > 0)
            {
                UpdateDestOrgData(formId, rowlist.ToArray(), ctx, allocateId, reStartTime, syncCount, usedTime, curIndex, ref preResult);
                failCount += GetFailCountFromResult(preResult);
            }
            Logger.Info("同步分配数据", "结束同步:" + syncCount + "条");
            {
                bool success = false;
                // Success means no batch result reported a failed record. A batch that ended
                // before saving adds no failures.
                if (failCount == 0)
                {
                    success = true;
                }
                string baseDataName = string.Empty;
                // The message names the first loaded record and adds "..." when more than one was
                // synced. For example, records named A and B give "A...", and a blank first name
                // stays blank.
                if (objs != null && objs.Length > 0 && objs[0] != null && objs[0]["Name"] != null)
                {
                    baseDataName = objs[0]["Name"].ToString();
                    if (objs.Length > 1 && !string.IsNullOrEmpty(baseDataName))
                    {
                        baseDataName = baseDataName + "...";
                    }
                }
                // SendMessage catches its own exceptions, so a messaging failure does not stop the
                // log total update below.
                SendMessage(ctx, success, form.Name, baseDataName, allocateId.ToString());
                // Totals are rewritten only for a run of more than 100 rows in which some, but not
                // all, rows failed. For example, 250 rows with 30 failures updates the log with
                // 250 and 30, while 80 rows with 5 failures leaves it unchanged.
                if (curIndex > 100 && failCount > 0 && failCount != curIndex)
                {
                    AllocateLogger.UpdateTotalAllocateLogInfoAtLast(ctx, allocateId, curIndex, failCount);
                }
            }
        }

        /// <summary>
        /// Sends a simple text message about the outcome to the current user and the administrator,
        /// linked to the allocation log by its id. Every exception inside is logged and then
        /// swallowed.
        /// </summary>
        private void SendMessage(Context ctx, bool success, string formName, string baseDataName, string allocateLogId)
        {
            try
            {
                //用户参数控制，避免了配置过多程序集引用，导致增加依赖
                IUserParameterService userparamservice = Kingdee.BOS.Contracts.ServiceFactory.GetService<IUserParameterService>(ctx);
                // This user parameter holds a JSON object. When its closeSyncAllocateMessage value
                // is true, no message is sent.
                string autoAllocLogBackupCount = userparamservice.Load(ctx, "AutoAllocLogBackupCount");//BOS_AutoAllocLogBackupCount
                JSONObject obj;
                bool CloseSyncAllocateLog;
                if (!string.IsNullOrEmpty(autoAllocLogBackupCount))
                {
                    obj = JSONObject.Parse(autoAllocLogBackupCount);
                    if (obj != null)
                    {
                        // The default false means that a missing key still lets the message go
                        // out.
                        obj.TryGetValue("closeSyncAllocateMessage", false, out CloseSyncAllocateLog);
                        if (CloseSyncAllocateLog)
                        {
                            return;
                        }
                    }
                }
                SimpleTextMessageSendInfo sendmsg = new SimpleTextMessageSendInfo();
                // The message setting, type, level, channel and source number are fixed values for
                // this notification; only the link id, sender and receivers vary per call.
                sendmsg.MsgSettingId = "62ec8332e678e8";
                sendmsg.LinkPKId = allocateLogId;
                sendmsg.MsgType = 1;
                sendmsg.Level = 1;
                sendmsg.SenderId = ctx.UserId;
                sendmsg.Channels = new int[] { 1 };
                // The HashSet holds the current user only once when that user is the
                // administrator.
                HashSet<long> ids = new HashSet<long>();
                ids.Add(ctx.UserId);
                ids.Add(FormConst.AdministratorID);
                sendmsg.ReceiverIds = ids.ToArray();
                sendmsg.SourceNumber = "SYS_XXLY02";
                sendmsg.Title = ResManager.LoadKDString("同步操作完成", "0151515155404000020777", SubSystemType.BOS);
                string temp = string.Empty;
                if (success)
                {
                    temp = ResManager.LoadKDString("成功", "002011030004993", SubSystemType.BOS);
                }
                else
                {
                    temp = ResManager.LoadKDString("失败", "002011030004996", SubSystemType.BOS);
                }
                // The localized template takes the form name, record name and the success or
                // failure word as {0}, {1} and {2}; {0} appears twice in it.
                string format = string.Format(ResManager.LoadKDString("{0}:{1}同步{2}。如要查看分配日志管理员请到【系统管理-组织机构-分配执行情况列表】查看，操作用户请到【{0}列表-业务操作-分配日志查询】查看。", "0151515155404000020778", SubSystemType.BOS), formName, baseDataName, temp);
                sendmsg.Content = format;
                Kingdee.BOS.MessageCenter.Contracts.ServiceFactory.GetMessageSendService(ctx).AsyncSendSimpleTextMessage(ctx, sendmsg);
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("App.Core.BaseService.SyncAllocateInfo", "同步操作，发送结果消息发生错误：" + ex.Message, ex);
                //发送消息失败，不再抛出异常。
            }
        }



        /// <summary>
        /// 分批同步组织分配数据
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="formId"></param>
        /// <param name="ctx"></param>
        /// <param name="reStartTime"></param>
        /// <param name="syncCount">同步数量</param>
        /// <param name="allocateId">同步id，分批同步时，需要用同一个id</param>
        public void UpdateAllocateTablePart(object[] ids, HashSet<string> destIds, string formId, Context ctx, DateTime reStartTime, int syncCount = 0, long allocateId = 0, DateTime? usedTime = null)
        {
            // This follows the same flow as UpdateAllocateTable, except that the allocation rows
            // are also restricted to the destination ids in destIds, so only the chosen target
            // copies are updated.
            if (ids.Length <= 0)
            {
                return;
            }
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            FormMetadata metadata = (FormMetadata)reader.Load(formId, true);
            BusinessInfo businessInfo = metadata.BusinessInfo;
            //判断控制策略
            Form form = businessInfo.GetForm();
            if (!BaseDataField.CheckOrgSeprStrategyType(form.StrategyType.ToString()))
            {
                return;
            }
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObject[] objs = dataReader.Load(ids.ToArray(), businessInfo.GetDynamicObjectType());//目标组织的单据
            ////获取需要分配的记录
            DataRow[] rows = GetAllocateRowsPart(form, businessInfo, objs, destIds, ctx);
            if (rows.Length <= 0)
            {
                return;
            }

            if (allocateId == 0)
            {
                allocateId = AllocateLogger.LogResult(ctx, businessInfo.GetForm().Id, rows, businessInfo, "2");
            }
            syncCount = rows.Length;
            if (allocateId == 0)
            {
                return;
            }
            // Batching, failure counting, messaging and the partial-failure log update below match
            // UpdateAllocateTable.
            int curIndex = 0;
            Logger.Info("同步分配数据", "开始同步:" + syncCount + "条");
            List<DataRow> rowlist = new List<DataRow>();
            int failCount = 0;
            IOperationResult preResult = null;
            foreach (DataRow rowItem in rows)
            {
                curIndex++;
                rowlist.Add(rowItem);
                if (rowlist.Count >= 100)
                {
                    Logger.Info("同步分配数据", "正在同步:第" + curIndex + "条");
                    UpdateDestOrgData(formId, rowlist.ToArray(), ctx, allocateId, reStartTime, syncCount, usedTime, curIndex, ref preResult);
                    failCount += GetFailCountFromResult(preResult);
                    preResult = null;
                    rowlist.Clear();
                }
            }
            if (rowlist.Count > 0)
            {
                UpdateDestOrgData(formId, rowlist.ToArray(), ctx, allocateId, reStartTime, syncCount, usedTime, curIndex, ref preResult);
                failCount += GetFailCountFromResult(preResult);
            }
            Logger.Info("同步分配数据", "结束同步:" + syncCount + "条");
            {
                bool success = false;
                if (failCount == 0)
                {
                    success = true;
                }
                string baseDataName = string.Empty;
                if (objs != null && objs.Length > 0 && objs[0] != null && objs[0]["Name"] != null)
                {
                    baseDataName = objs[0]["Name"].ToString();
                    if (objs.Length > 1 && !string.IsNullOrEmpty(baseDataName))
                    {
                        baseDataName = baseDataName + "...";
                    }
                }
                SendMessage(ctx, success, form.Name, baseDataName, allocateId.ToString());
                if (curIndex > 100 && failCount > 0 && failCount != curIndex)
                {
                    AllocateLogger.UpdateTotalAllocateLogInfoAtLast(ctx, allocateId, curIndex, failCount);
                }
            }
        }

        //用于分批同步的获取需要进行分配的数据
        private DataRow[] GetAllocateRowsPart(Form form, BusinessInfo businessInfo, DynamicObject[] dataEntitys, HashSet<string> hsDestIds, Context ctx)
        {
            // Builds the same query as GetAllocateRows, with one more filter that keeps only rows
            // whose FDestId is in the @DESTIDS table parameter built from hsDestIds.
            string sourceTable = businessInfo.RootTable.Entity.TableName; // 当前单据主表名
            string pkFieldName = businessInfo.GetForm().PkFieldName; // 主键字段Key
            string masterFieldName = businessInfo.GetForm().MasterPKFieldName;
            string[] sourceBillIDs = new string[dataEntitys.Length];
            for (int i = 0; i < dataEntitys.Length; i++)
            {
                sourceBillIDs[i] = dataEntitys[i]["msterID"] == null ? "" : dataEntitys[i]["msterID"].ToString();
            }
            sourceBillIDs = sourceBillIDs.Distinct().ToArray();
            List<DataRow> rows = new List<DataRow>();
            // Either list being empty returns no rows without running the query.
            if (sourceBillIDs.Count() == 0 || hsDestIds.Count() == 0)
            {
                return rows.ToArray();
            }
            // The set is copied to an array for the table-valued parameter, and the HashSet
            // already holds each destination id only once.
            string[] destBillIds = hsDestIds.ToArray();
            List<SqlParam> paramObj = new List<SqlParam>();
            paramObj.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, sourceBillIDs));
            paramObj.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, form.Id)); // 这里的FormId是不会被修改的，所以可以使用当前FormId来替代，
            paramObj.Add(new SqlParam("@DESTIDS", KDDbType.udt_varchartable, destBillIds));

            //以下记录分配历史以后，可以检索子类记录
            string base_sql = @"SELECT FEntryId,FSourceId,FDestId, FHeadSourceId 
                                                FROM {0} T0 
                                                WHERE FFORMID = @FFORMID
                                                AND T0.FDestId IN (" + StringUtils.GetSqlWithCardinality(sourceBillIDs.Count(), "@DESTIDS", 2, false)
                                                        + @")
                                                AND T0.FSourceId IN (
                                                                        SELECT TO_CHAR(T1.{2}) 
                                                                        FROM {1} T1 
                                                                        WHERE T1.{3} in ( " + StringUtils.GetSqlWithCardinality(sourceBillIDs.Count(), "@IDS", 2, false) + @")        
                                                                    ) ";

            // {0} is the allocation table; {1} to {3} are the root table, its primary key and its
            // master-id column from the form metadata.
            string sql = string.Format(base_sql, "T_ORG_BASEDATAALLOCATEENTRY", sourceTable, pkFieldName, masterFieldName);
            DataRow[] dataRow = DBUtils.ExecuteDataSet(ctx, sql, paramObj).Tables[0].Rows.ToArray<DataRow>();
            return dataRow;
        }

        /// <summary>
        /// Counts failed records in a save result, each at most once, keyed by DataEntityIndex.
        /// Validation errors are counted first, then operate results whose SuccessStatus is false.
        /// For example, two errors on index 0 plus failed results on indexes 2 and 0 give 2. A null
        /// result counts as 0.
        /// </summary>
        private int GetFailCountFromResult(IOperationResult result)
        {
            int failCount = 0;
            if (result == null)
            {
                return failCount;
            }
            HashSet<int> hasFailDataEntityIndex = new HashSet<int>();
            foreach (ValidationErrorInfo info in result.ValidationErrors)
            {
                if (!hasFailDataEntityIndex.Contains(info.DataEntityIndex))
                {
                    hasFailDataEntityIndex.Add(info.DataEntityIndex);
                    failCount++;
                }
            }
            foreach (OperateResult info in result.OperateResult)
            {
                if (!info.SuccessStatus && !hasFailDataEntityIndex.Contains(info.DataEntityIndex))
                {
                    hasFailDataEntityIndex.Add(info.DataEntityIndex);
                    failCount++;
                }
            }
            return failCount;
        }
        /// <summary>
        /// 更新分配的对象
        /// </summary>
        /// <param name="formId">实体标识</param>
        /// <param name="rows">要分配的记录集合</param>
        /// <param name="ctx">上下文</param>
        /// <param name="result">保存结果</param>
        private void UpdateDestOrgData(string formId, DataRow[] rows, Context ctx, long allocaLogId, DateTime beginTime, int syncCount, DateTime? usedTime, int curIndex, ref IOperationResult result)
        {
            // Handles one batch. It loads the source and destination records, repairs entry
            // mappings, and copies unlocked field values through a ValueSetter. It then saves the
            // destinations and updates entry master ids inside one transaction, and logs
            // per-record results. result keeps its incoming value when the form lacks a create or
            // use organization field or either side loads nothing.
            Logger.Info("保存后同步", "开始同步", true);
            MetadataXmlReader reader = new MetadataXmlReader(ctx);
            FormMetadata metadata = (FormMetadata)reader.Load(formId, true);
            BusinessInfo businessInfo = metadata.BusinessInfo;
            // Entrys covers the form's head and entry entities. The field-copy loop walks all of
            // them, and the master-id update skips the head kinds.
            List<Entity> entitys = businessInfo.Entrys;


            LayoutInfo layoutInfo = metadata.GetLayoutInfo();
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();//保存服务
            OperateOption option = OperateOption.Create();
            // Warnings and interaction prompts are switched off, so the save below needs no user
            // response.
            OperateOptionUtils.SetIgnoreWarning(option, true);
            option.SetIgnoreInteractionFlag(true);

            //business objs, if want to compute allocate data, need  dynamicobj
            BusinessDataReader dataReader = new BusinessDataReader(ctx);
            DynamicObjectType sourceType = businessInfo.GetDynamicObjectType();
            DynamicProperty sourcePrimaryKey = sourceType.PrimaryKey;
            // Holds the distinct source ids of the batch, because several rows share one source
            // when it is allocated to several organizations.
            HashSet<string> sourceBillIds = new HashSet<string>();
            foreach (DataRow row in rows)
            {
                sourceBillIds.Add(row["FSourceId"].ToString());
            }

            DynamicObject[] sourceObjs = dataReader.Load(sourceBillIds.ToArray(), sourceType);//原组织的单据
            // If no source loads, the batch ends without saving and result is left unchanged.
            if (sourceObjs.Length == 0)
            {
                return;
            }
            //目标组织的id及源基础资料主表id
            HashSet<string> destPkIds = new HashSet<string>();
            //用主键去匹配源数据，并且227080要查询子表数据
            Dictionary<DynamicObject, List<string>> sourceDestIdsDic = new Dictionary<DynamicObject, List<string>>();

            // needRepairRecords collects destinations whose allocation row has a blank
            // FHeadSourceId; desIdEntryIdMap keeps the first FEntryId seen for each destination.
            HashSet<string> needRepairRecords = new HashSet<string>();
            Dictionary<string, string> desIdEntryIdMap = new Dictionary<string, string>();
            foreach (DataRow row in rows)
            {
                string destId = row["FDestId"].ToString();
                destPkIds.Add(destId);
                foreach (DynamicObject sourceObj in sourceObjs)
                {
                    // Rows are matched to sources by comparing the source primary key as text with
                    // FSourceId. A row whose source did not load adds its destination to destPkIds
                    // only.
                    if (sourceObj[sourcePrimaryKey].ToString() == row["FSourceId"].ToString())
                    {
                        List<string> destIdList;
                        if (!sourceDestIdsDic.TryGetValue(sourceObj, out destIdList))
                        {
                            destIdList = new List<string>();
                            sourceDestIdsDic.Add(sourceObj, destIdList);
                        }
                        destIdList.Add(destId);
                        if (string.IsNullOrWhiteSpace(row["FHeadSourceId"].ToString()))
                        {
                            if (!needRepairRecords.Contains(destId))
                            {
                                needRepairRecords.Add(destId);
                            }
                        }
                        if (!desIdEntryIdMap.ContainsKey(destId))
                        {
                            desIdEntryIdMap.Add(destId, row["FEntryId"].ToString());
                        }
                    }
                }

            }

            BusinessDataReader bdataReader = new BusinessDataReader(ctx);
            DynamicObject[] destObjs = bdataReader.Load(destPkIds.ToArray(), businessInfo.GetDynamicObjectType());//目标组织的单据
            // If none of the destinations loads, the batch ends without saving.
            if (destObjs.Length == 0)
            {
                return;
            }
            //表头要修复数据，子组织可以写死，因为不会是基础资料
            //表体要装备修复数据
            Form form = businessInfo.GetForm();
            // These fields must be set before RepairAllocationData runs below, because
            // RepairEntry's batch update builds its columns and parameters from them.
            _isString = form.PkFieldType == EnumPkFieldType.String;
            _mastIdFieldName = form.MasterPKFieldName;
            _pkIdFieldName = form.PkFieldName;

            // One ValueSetter serves every pair in the batch. DestObj and EntryId are reassigned
            // per destination and its allocation info is cleared after each one, while the entry
            // collections it gathers feed UpdateEntrysMasterData during the save.
            ValueSetter valueSetter = new ValueSetter();
            valueSetter.BusinessInfomation = businessInfo;
            valueSetter.CTX = ctx;
            valueSetter.AllocateTableName = "T_ORG_BASEDATAALLOCATEENTRY";
            HashSet<object> destIds = new HashSet<object>();
            foreach (DynamicObject sourceObj in sourceObjs)
            {

                #region 处理空records问题
                //切换组织后， 对于新增加的组织，是通过字段修改事件获取的记录，其专用分配数据为空
                //对于这样的数据，需要添加上新的字段

                RepairAllocationData(sourceObj, destObjs, businessInfo, needRepairRecords, valueSetter, desIdEntryIdMap, ctx);
                #endregion

                // The collected master ids limit the control-policy query in GetAllocateControlAll
                // to the records of this batch.
                object destId = sourceObj["msterId"];//基础资料主表id是msterId
                if (!destIds.Contains(destId))
                {
                    destIds.Add(destId);
                }
            }

            //repair the null source id fields which we need to use in next logic, if don't repair, null id fields will lead to error when try to match one to many lookupEdit 

            //repair entrysIds in psuedo entrys table 
            if (_isRepaired)
            {
                // _isRepaired was set by RepairAllocationData in the loop above; the update fills
                // FHeadSourceId from FSourceId for this batch's source ids.
                string updateSql = string.Format(updateBasedataAllocate, "T_ORG_BASEDATAALLOCATEENTRY");
                List<SqlParam> INParams = new List<SqlParam>();
                INParams.Add(new SqlParam("@FFormId", KDDbType.AnsiString, businessInfo.GetForm().Id));
                INParams.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, sourceBillIds.ToArray()));
                DBUtils.Execute(ctx, updateSql, INParams);
            }
            //if create org field and use org is not empty
            string createFieldKey = businessInfo.GetForm().CreateOrgFieldKey;
            string useFieldKey = businessInfo.GetForm().UseOrgFieldKey;
            string rootTableName = businessInfo.RootTable.Entity.TableName;
            string pkMasterFieldName = businessInfo.GetForm().MasterPKFieldName;
            var pkFieldType = businessInfo.GetForm().PkFieldType;
            var pkFieldName = businessInfo.GetForm().PkFieldName;

            // Field copying, saving and logging all need both organization fields. Without them,
            // the batch still loads data and repairs entry mappings, but it saves nothing.
            if (!string.IsNullOrWhiteSpace(createFieldKey) && !string.IsNullOrWhiteSpace(useFieldKey))
            {
                // The "_Id" suffix reads the use organization's id property instead of the
                // organization object, and that id is used in lock keys and lookup handling.
                string useOrgFieldPropertyNameKey = businessInfo.GetField(useFieldKey).PropertyName + "_Id";
                int i = 1;
                Logger.Info("保存后同步", "开始处理分配后的数据", true);

                // One query returns the lock setting of each controlled property for the records
                // in destIds, by property key and target organization. It is filtered per source
                // below.
                DataTable allocateDt = GetAllocateControlAll(formId, rootTableName, createFieldKey, useFieldKey, pkMasterFieldName, destIds, pkFieldType, businessInfo, ctx);
                //处理每一条数据
                #region 最外层遍历
                //遍历每条数据
                #region 遍历源
                foreach (DynamicObject sourceObj in sourceObjs)
                {
                    Logger.Info("保存后同步", "处理源的第" + i + "条数据", true);
                    i++;
                    int j = 1;
                    if (sourceDestIdsDic.ContainsKey(sourceObj))
                    {
                        List<string> destIds1 = sourceDestIdsDic[sourceObj];
                        HashSet<string> destIdsFromSource = new HashSet<string>(destIds1, StringComparer.InvariantCultureIgnoreCase);
                        // lockDic maps the upper-cased property key and the target organization to
                        // FLocked, and the first row for each key wins. For example, a row for
                        // property FName and organization 100 gives the key "FNAME_100".
                        Dictionary<string, string> lockDic = new Dictionary<string, string>();
                        //获取锁定信息
                        string sourceId = sourceObj["msterId"].ToString();
                        for (int a = 0; a < allocateDt.Rows.Count; a++)
                        {
                            string fpkId = allocateDt.Rows[a]["FPkId"].ToString();
                            // allocateDt holds rows for all sources, and only the rows whose FPkId
                            // equals this source's master id are used.
                            if (fpkId != sourceId)
                            {
                                continue;
                            }
                            string keyTarget = allocateDt.Rows[a]["FKey"].ToString().ToUpperInvariant() + "_" + allocateDt.Rows[a]["FTARGETORGID"].ToString();
                            if (!lockDic.ContainsKey(keyTarget))
                            {
                                lockDic.Add(keyTarget, allocateDt.Rows[a]["FLocked"].ToString());
                            }


                        }
                        #region 遍历目标
                        //遍历目标
                        foreach (DynamicObject destObj in destObjs)
                        {
                            Logger.Info("保存后同步", "处理分配后的第" + j + "条数据", true);
                            j++;
                            valueSetter.DestObj = destObj;
                            // Each loaded destination id came from a batch row, which also put
                            // that row's FEntryId into desIdEntryIdMap.
                            valueSetter.EntryId = desIdEntryIdMap[destObj["Id"].ToString()];
                            // destObjs holds every destination of the batch, so this check limits
                            // the work to copies allocated from the current source.
                            if (destIdsFromSource.Contains(destObj[sourcePrimaryKey].ToString()))
                            {
                                List<ILookUpField> lookUpFields = new List<ILookUpField>();
                                List<long> otherOrgIds = new List<long>();
                                #region 遍历实体
                                foreach (Entity entity in entitys)
                                {
                                    #region 遍历字段
                                    foreach (var field in entity.Fields)
                                    {
                                        if (!string.IsNullOrWhiteSpace(field.FieldName) && field.DynamicProperty != null)
                                        {
                                            FieldAppearance appearance = layoutInfo.GetFieldAppearance(field.Key);

                                            // Fields with no layout appearance, the create and use
                                            // organization fields, and image fields are never
                                            // copied.
                                            if (appearance == null || field.Key == form.CreateOrgFieldKey || field.Key == form.UseOrgFieldKey || field is ImageField)
                                            {
                                                continue;
                                            }
                                            // The lock key pairs the field key with the
                                            // destination's use organization, in the same format
                                            // as the lockDic keys.
                                            string isLockKey = field.Key.ToUpperInvariant() + "_" + destObj[useOrgFieldPropertyNameKey].ToString();
                                            string isLocked;
                                            // A field is synced when it is the number field, has
                                            // no control row, or has the lock flag "1". A
                                            // controlled field with any other flag keeps the
                                            // destination's own value. For example, FNAME_100
                                            // mapped to "0" leaves FName unchanged for
                                            // organization 100.
                                            if (field.Key == form.NumberFieldKey || !lockDic.TryGetValue(isLockKey, out isLocked) || isLocked == "1")
                                            {
                                                // Lookups to other organization-controlled base data
                                                // are not copied here. They are collected together
                                                // with the destination's use organization and handed
                                                // to DealILookUpField, while all other fields are
                                                // copied by SetObjValue.
                                                if (field is ILookUpField && ((ILookUpField)field).LookUpObject != null && BaseDataField.CheckOrgSeprStrategyType(((ILookUpField)field).LookUpObject.StrategyType))
                                                {
                                                    //需要将所有基础资料的创建组织都分配为当前组织
                                                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((ILookUpField)field).LookUpObject.OrgFieldName) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(((ILookUpField)field).LookUpObject.MasterIdFieldName))
                                                    {
                                                        continue;
                                                    }
                                                    lookUpFields.Add(((ILookUpField)field));
                                                    otherOrgIds.Add(Convert.ToInt64(destObj[useOrgFieldPropertyNameKey]));
                                                    //查询本字段的分配信息
                                                    valueSetter.EntityAllocateionInfos.BeginInit(destObj["Id"].ToString(), sourceObj["Id"].ToString(), field.Entity.TableName);
                                                    #region 当时子单据时，查询父单据
                                                    //如果是子单据，则需要增加分配对应父单据
                                                    if (field.Entity is SubEntryEntity)
                                                    {
                                                        int layerCount = 0;
                                                        // A sub-entry field is paired at the level of its
                                                        // top entry entity, because only that level's rows
                                                        // are matched between source and destination below.
                                                        EntryEntity TopParentEntity = GetParentEntityTop(((SubEntryEntity)field.Entity), ref layerCount);
                                                        // If the top entity has no property, or the
                                                        // destination does not hold a collection for it,
                                                        // this field is skipped.
                                                        if (TopParentEntity.DynamicProperty == null || !(destObj[TopParentEntity.DynamicProperty] is DynamicObjectCollection))
                                                        {
                                                            continue;
                                                        }
                                                        //父级可能有多个行，因为是顶级所以那么每一行都需要处理，并且只需要那等于父级行号的行
                                                        DynamicObjectCollection destEntryCollection = destObj[TopParentEntity.DynamicProperty] as DynamicObjectCollection;
                                                        DynamicObjectCollection sourceEntryCollection = sourceObj[TopParentEntity.DynamicProperty] as DynamicObjectCollection;
                                                        // Maps destination entry ids to source entry ids for
                                                        // the top entity, so each destination row is paired
                                                        // with its source row by id rather than by position.
                                                        Dictionary<string, string> destEntryIdSourceEntryIdMap = valueSetter.GetAllocationInfo(ctx, TopParentEntity, destObj["Id"].ToString());
                                                        foreach (DynamicObject destEntry in destEntryCollection)
                                                        {
                                                            string sourceEntryId;
                                                            // Destination rows without a mapped source entry, or
                                                            // whose source row cannot be found, record nothing.
                                                            if (destEntryIdSourceEntryIdMap.TryGetValue(destEntry["Id"] == null ? "" : destEntry["Id"].ToString(), out sourceEntryId))
                                                            {
                                                                DynamicObject sourceEntryObj = valueSetter.FindTargetDObj(sourceEntryId, sourceEntryCollection);
                                                                if (sourceEntryObj != null)
                                                                {
                                                                    //增加分配记录
                                                                    valueSetter.RecordEntryDelMessage(ctx, field, sourceEntryObj, destEntry);
                                                                }

                                                            }
                                                        }
                                                    }
                                                    else if (field.Entity is EntryEntity)
                                                    {
                                                        // For a plain entry field, the whole source and
                                                        // destination objects are passed, and
                                                        // RecordEntryDelMessage does the row pairing.
                                                        valueSetter.RecordEntryDelMessage(ctx, field, sourceObj, destObj);
                                                    }
                                                    #endregion
                                                    valueSetter.EntityAllocateionInfos.EndInit();
                                                }
                                                else
                                                {
                                                    valueSetter.SetObjValue(destObj, sourceObj, field);
                                                }

                                            }
                                        }
                                    }
                                    #endregion


                                }
                                #endregion

                                // After all fields, the collected lookup fields and entry mappings
                                // are applied to this destination and its entry sequences are set
                                // from the source. The per-destination mapping state is then
                                // cleared before the next pair.
                                valueSetter.LookUpFields = lookUpFields;
                                valueSetter.DealEntityAlloctionInfo();
                                valueSetter.DealILookUpField(lookUpFields, destObj, ctx, otherOrgIds, businessInfo, sourceObj);
                                valueSetter.SetEntrySeqs(sourceObj, destObj, businessInfo);
                                valueSetter.EntityAllocateionInfos.ClearUselessFields();
                                valueSetter.EntityAllocateionInfos.Clear();

                            }
                            #endregion


                        }
                        #endregion
                    }
                }
                #endregion
                #region 保存目标
                IDBService dbService = ServiceHelper.GetService<IDBService>();
                //加载引用对象，防止丢失
                dbService.LoadReferenceObject(ctx, destObjs, sourceType, false);
                Logger.Info("保存后同步", "结束处理分配后的数据", true);
				#region 加上事务
                // Complete is reached only when both the save and the master-id update finish
                // without an exception, so neither is committed without the other.
                using (KDTransactionScope kDTransaction = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
                {
                    if (destObjs.Length > 0)
                    {
                        Logger.Info("保存后同步", "开始保存数据", true);
                        option.SetVariableValue("isSyncAllocateByClient", true);
                        result = saveService.Save(ctx, businessInfo, destObjs, option, "");
                        Logger.Info("保存后同步", "结束保存数据", true);
                    }
                    Logger.Info("保存后同步", "开始更新masterid", true);
                    // This uses the entry mappings the ValueSetter gathered during field copying,
                    // so it has to follow the copy loop and the save.
                    UpdateEntrysMasterData(valueSetter, businessInfo, ctx);
                    Logger.Info("保存后同步", "结束更新masterid", true);
                    kDTransaction.Complete();
                } 
				#endregion
                // Log writing needs a save result and is skipped without one.
                if (result != null)
                {
                    Logger.Info("保存后同步", "开始写日志", true);
                    Dictionary<string, BeforeSaveObject> tempObjs = new Dictionary<string, BeforeSaveObject>();
                    // tempObjsIndex is keyed by each record's 0-based position in destObjs, the
                    // same order in which the records were passed to Save.
                    Dictionary<int, BeforeSaveObject> tempObjsIndex = new Dictionary<int, BeforeSaveObject>();
                    int recordIndex = 0;
                    foreach (DynamicObject destObj in destObjs)
                    {
                        string createFieldPropertyName = businessInfo.GetField(createFieldKey).PropertyName + "_Id";
                        string objTypeCreateFieldPropertyName = businessInfo.GetField(businessInfo.GetForm().NumberFieldKey).PropertyName;
                        string objTypeFieldPropertyName = businessInfo.GetField(businessInfo.GetForm().NameFieldKey).PropertyName;

                        BeforeSaveObject beforeSaveObj = new BeforeSaveObject();
                        // Each entry records the creating organization, receiving organization,
                        // number and name of the saved copy for the allocation log.
                        beforeSaveObj.CreateOrgId = (long)destObj[createFieldPropertyName];
                        beforeSaveObj.AllocatOrgId = (long)destObj[useOrgFieldPropertyNameKey];
                        beforeSaveObj.ObjectTypeId = (string)destObj[objTypeCreateFieldPropertyName];
                        beforeSaveObj.ObjectTypeName = destObj[objTypeFieldPropertyName].ToString();
                        tempObjs[destObj["Id"].ToString()] = beforeSaveObj;
                        tempObjsIndex[recordIndex] = beforeSaveObj;
                        recordIndex++;
                    }
                    AllocateLogger.UpdateResult(result, ctx, businessInfo.GetForm().Id, allocaLogId, beginTime, syncCount, tempObjsIndex, destPkIds, usedTime, curIndex);
                    Logger.Info("保存后同步", "结束写日志", true);
                }

                Logger.Info("保存后同步", "结束同步", true);
                #endregion
            }
        }
        /// <summary>
        /// 更新基础资料的分录ID与主ID
        /// </summary>
        /// <param name="valueSetter"></param>
        /// <param name="businessInfo"></param>
        private void UpdateEntrysMasterData(ValueSetter valueSetter, BusinessInfo businessInfo, Context ctx)
        {
            //所有的基础资料id
            Dictionary<string, List<AllocateInfo>> destAllocateInfos = valueSetter.EntryCollectionDic;
            string entityAllocationTBName;
            // Walks each entry entity. For a real table, it first lets the ValueSetter repair the
            // table. Then, if the ValueSetter gathered mappings under that table name, it writes
            // each mapping's SourceId into the master-id column of the entry row whose key is
            // DestId.
            foreach (Entity entity in businessInfo.Entrys)
            {
                //表头不需要更新
                if (entity is SubHeadEntity || entity is HeadEntity)
                {
                    continue;
                }
                #region 从这里开始属于更新分录
                entityAllocationTBName = entity.TableName;
                #region 普通分录或数据表数据修复
                //物理表
                if (entity.SchemaType == SchemaType.Real)
                {
                    valueSetter.RepairEntryTable(entityAllocationTBName);
                    //分录
                    if (!string.IsNullOrWhiteSpace(entityAllocationTBName) && destAllocateInfos.ContainsKey(entity.TableName))
                    {
                        List<AllocateInfo> curEntryAllocationInfo;
                        //根据从startDt中检索出来的分配信息更新每个分录的ID
                        if (destAllocateInfos.TryGetValue(entity.TableName, out curEntryAllocationInfo))
                        {
                            // The lambda fills the DataTable that the overload below creates, with
                            // one row per AllocateInfo.
                            UpdateEntrysMasterData(entity, entityAllocationTBName, (DataTable dt) =>
                            {
                                //获取当前需要更新的分录, 将每个需要更新的分录的id插入dt
                                DataRow row;
                                foreach (AllocateInfo info in curEntryAllocationInfo)
                                {
                                    row = dt.NewRow();
                                    row[_mastIdFieldName] = info.SourceId;
                                    row[entity.EntryPkFieldName] = info.DestId;
                                    dt.Rows.Add(row);
                                }
                            }, ctx);
                        }
                    }
                }
                #endregion
                #endregion
            }
        }

        /// <summary>
        /// Batch-updates one entry table. fillDt adds pairs of master id and entry key, and each
        /// matching entry row gets its master-id column set. For example, the pair (5001, 7002)
        /// sets the master id to 5001 where the entry key is 7002. Column types follow _isString,
        /// so the fields must already be set. An empty fill issues no SQL.
        /// </summary>
        private void UpdateEntrysMasterData(Entity entity, string entityAllocationTBName, FillDt fillDt, Context ctx)
        {
            DataTable startDt = new DataTable(entityAllocationTBName);
            if (_isString)
            {
                startDt.Columns.Add(new DataColumn(_mastIdFieldName, typeof(string)));
                startDt.Columns.Add(new DataColumn(entity.EntryPkFieldName, typeof(string)));
            }
            else
            {
                startDt.Columns.Add(new DataColumn(_mastIdFieldName, typeof(long)));
                startDt.Columns.Add(new DataColumn(entity.EntryPkFieldName, typeof(long)));
            }
            fillDt(startDt);
            //命中不要执行任何操作
            if (startDt.Rows.Count == 0)
            {
                return;
            }
            // Each DataTable row becomes one update: the set expression takes the master-id column
            // and the where expression matches the entry key column.
            BatchSqlParam whereParam = new BatchSqlParam(entityAllocationTBName, startDt, "");
            if (_isString)
            {
                whereParam.AddSetExpression(_mastIdFieldName, KDDbType.AnsiString, _mastIdFieldName);
                whereParam.AddWhereExpression(entity.EntryPkFieldName, KDDbType.AnsiString, entity.EntryPkFieldName, "");
            }
            else
            {
                whereParam.AddSetExpression(_mastIdFieldName, KDDbType.Int64, _mastIdFieldName);
                whereParam.AddWhereExpression(entity.EntryPkFieldName, KDDbType.Int64, entity.EntryPkFieldName, "");
            }
            DBUtils.BatchUpdate(ctx, whereParam, "");
        }

        private DataTable CreateDataTable(string entryAlloctionTable)
        {
            return new DataTable(entryAlloctionTable)
            {
                Columns =
                    {
                    CreateDataColumn("FENTRYID",typeof(string)),
                    CreateDataColumn("FPKID",typeof(string)),
                    CreateDataColumn("FSOURCEID",typeof(string)),
                    CreateDataColumn("FDESTID",typeof(string))
                    }
            };
        }
        private DataColumn CreateDataColumn(string strColumnName, Type type)
        {
            return new DataColumn(strColumnName, type);
        }

        /// <summary>
        /// 修复需要修复的目标单据的分录与源分录的对应关系
        /// </summary>
        private void RepairAllocationData(DynamicObject sourceObj, DynamicObject[] targetObjs, BusinessInfo businessInfo, HashSet<string> needRepairRecords, ValueSetter valueSetter, Dictionary<string, string> DestIdEntryIdMap, Context ctx)
        {
            // For each destination flagged in needRepairRecords, this points the ValueSetter at
            // the destination's entry id and rebuilds master ids for every top-level entry entity
            // by row position. Sub-entries are reached through RepairEntry with hasChild true, and
            // unflagged destinations are left untouched.
            foreach (DynamicObject targetObj in targetObjs)
            {
                string destId = targetObj["Id"].ToString();
                if (needRepairRecords.Contains(destId))
                {
                    _isRepaired = true;
                    valueSetter.EntryId = DestIdEntryIdMap[targetObj["Id"].ToString()];
                    foreach (Entity entity in businessInfo.Entrys)
                    {
                        if (!(entity is SubHeadEntity) && !(entity is HeadEntity))
                        {
                            if (entity is SubEntryEntity)
                            {
                                continue;
                            }
                            RepairEntry(sourceObj, targetObj, valueSetter, entity, true, ctx);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Repairs each child sub-entry of one pair of source and target entry rows, passing
        /// hasChild false, so nesting stops one level below the entry.
        /// </summary>
        private void RepairSubEntry(DynamicObject sourceObj, DynamicObject targetObj, EntryEntity entity, ValueSetter valueSetter, Context ctx)
        {
            List<string> result = new List<string>();
            foreach (SubEntryEntity subEntity in entity.ChildEntitys)
            {
                RepairEntry(sourceObj, targetObj, valueSetter, subEntity, false, ctx);
            }
        }

        /// <summary>
        /// Pairs source and target entry rows by position and writes each source row id into the
        /// target row's master-id column. Only the first min(source, target) rows are paired: 5
        /// source rows against 3 target rows pair indexes 0 to 2. Rows where either side or its id
        /// is null are skipped.
        /// </summary>
        private void RepairEntry(DynamicObject sourceObj, DynamicObject targetObj, ValueSetter valueSetter, Entity entity, bool hasChild, Context ctx)
        {
            DynamicObjectCollection sourceEntrys = sourceObj[entity.DynamicProperty] as DynamicObjectCollection;
            DynamicObjectCollection targetEntrys = targetObj[entity.DynamicProperty] as DynamicObjectCollection;
            int count = sourceEntrys.Count > targetEntrys.Count ? targetEntrys.Count : sourceEntrys.Count;
            string entityAllocationTBName = entity.TableName;
            // Entities without a real physical table are not repaired, and neither are entities
            // whose table name is blank.
            if (entity.SchemaType != SchemaType.Real)
            {
                return;
            }
            valueSetter.RepairEntryTable(entityAllocationTBName);
            if (string.IsNullOrWhiteSpace(entityAllocationTBName))
            {
                return;
            }
            // Sub-entry repairs run from inside this fill callback, so their updates execute
            // before this entity's own batch update.
            UpdateEntrysMasterData(entity, entityAllocationTBName, (DataTable dt) =>
            {
                //获取当前需要更新的分录, 将每个需要更新的分录的id插入dt
                DataRow row;
                for (int i = 0; i < count; i++)
                {
                    if (sourceEntrys[i] == null || sourceEntrys[i]["Id"] == null || targetEntrys[i] == null || targetEntrys[i]["Id"] == null)
                    {
                        continue;
                    }
                    row = dt.NewRow();
                    row[_mastIdFieldName] = sourceEntrys[i]["Id"];
                    row[entity.EntryPkFieldName] = targetEntrys[i]["Id"];
                    dt.Rows.Add(row);
                    if (hasChild)
                    {
                        RepairSubEntry(sourceEntrys[i], targetEntrys[i], entity as EntryEntity, valueSetter, ctx);
                    }

                }
            }, ctx);
        }


        /// <summary>
        /// 修改查询分配的信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="bdTable"></param>
        /// <returns></returns>
        private DataTable GetAllocateControlAll(string formId, string bdTable, string createOrg, string useOrg, string pkmasterField, HashSet<object> pkIds, EnumPkFieldType pkFieldType, BusinessInfo businessInfo, Context ctx)
        {
            // Reads control-policy property rows for the records in pkIds. Each row gives a
            // property key, the target organization, the policy's create organization, the lock
            // flag, and the record's master id as FPkId.
            string inheritFormId = businessInfo.GetForm().InheritId;
            // InheritId is searched for a comma-wrapped ancestor name. When it contains
            // BOS_OrgControlBDModel (checked first) or HR_BaseDataModel, that name replaces the
            // whole chain as @inheritId; otherwise the chain itself is passed. For example,
            // ",A,BOS_OrgControlBDModel," becomes "BOS_OrgControlBDModel".
            if (inheritFormId.IndexOf(string.Format(",{0},", "BOS_OrgControlBDModel")) != -1)
            {
                inheritFormId = "BOS_OrgControlBDModel";
            }
            else if (inheritFormId.IndexOf(string.Format(",{0},", "HR_BaseDataModel")) != -1)
            {
                inheritFormId = "HR_BaseDataModel";
            }
            // The cardinality index is 2 for string keys and 1 otherwise, and it also selects the
            // string or integer table parameter below.
            int index = 1;
            if (pkFieldType == EnumPkFieldType.String)
            {
                index = 2;
            }
            string querySql = StringUtils.GetSqlWithCardinality(pkIds.Count(), "@IDS", index, false);
            StringBuilder sb = new StringBuilder();
            // The lock flag comes from the property constraint table when it holds a
            // non-modifiable row for this form or its inherited model, taking the highest FLOCKED
            // per property. Otherwise the control entry's own FLocked is used.
            sb.AppendLine("SELECT t1.FKey, t2.FTARGETORGID, t3.FCreateOrgID, isnull(t5.FLOCKED, t1.FLocked) as FLOCKED,t4.{4} as FPkId FROM t_org_bdctrlpropentry t1");
            sb.AppendLine("join t_org_bdctrltorgentry t2 on t1.FTargetOrgEntryID = t2.FTargetOrgEntryID");
            sb.AppendLine("join t_org_bdctrlPolicy t3 on t2.FPolicyID=t3.FPolicyID");
            //由于是根据formid去查，而formid对于子受控也都是父级的formid
            sb.AppendLine("left join (select FPROPERTYKEY,max(FLOCKED) as FLOCKED from {0} where (FBASEDATATYPEID = @formId or FBASEDATATYPEID = @inheritId) and FISCANMODIFY = '0' group by FPROPERTYKEY) t5 on t1.FKEY = t5.FPROPERTYKEY");
            // The base data table is joined on its create organization, and the target
            // organization must equal the record's use organization, so each row describes one
            // record's copy in one target organization.
            sb.AppendLine("join {1} t4 on t3.FCreateOrgID = t4.{2}");
            sb.AppendLine("WHERE t2.FTARGETORGID = t4.{3} and t3.FBaseDataTypeID=@formId");
            // querySql reads @IDS and is followed by a filter on b.FID, so EXISTS keeps only
            // records whose master id is in the parameter.
            sb.AppendLine("and EXISTS (" + querySql + " WHERE b.FID=t4.{4})");

            // {0} is the constraint table, {1} the base data table, and {2} to {4} its create
            // organization, use organization and master-id columns.
            string sql = string.Format(sb.ToString(), "T_ORG_BDCTRLPROPCONSTRAIN", bdTable, createOrg, useOrg, pkmasterField);

            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@formId", KDDbType.AnsiString, formId));
            ps.Add(new SqlParam("@inheritId", KDDbType.AnsiString, inheritFormId));
            if (index == 2)
            {
                ps.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, pkIds.ToArray<string>()));
            }
            else
            {
                ps.Add(new SqlParam("@IDS", KDDbType.udt_inttable, pkIds.ToArray<long>()));
            }

            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql, ps);
            DataTable dt = ds.Tables[0];
            return dt;

        }

        /// <summary>
        /// Climbs ParentEntity links from a sub-entry until it reaches a parent that is not a
        /// SubEntryEntity, and returns that parent. layerCount grows with each climb past the
        /// direct parent and the loop stops once it exceeds 10, so at most 11 further climbs occur.
        /// A null parent ends the walk and null is returned.
        /// </summary>
        private EntryEntity GetParentEntityTop(SubEntryEntity subEntity, ref int layerCount)
        {
            EntryEntity parentEntity = subEntity.ParentEntity;
            while (parentEntity is SubEntryEntity)
            {
                if (layerCount > 10)
                {
                    break;
                }
                parentEntity = ((SubEntryEntity)parentEntity).ParentEntity;
                if (parentEntity == null)
                {
                    break;
                }
                layerCount++;
            }
            return parentEntity;
        }
    }
}
