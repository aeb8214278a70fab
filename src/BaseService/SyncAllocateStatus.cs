/*
 * Propagates the enable or forbid status of base data records to the copies allocated from them to
 * other organisations. UpdateAllocateTable loads the form metadata and the records, then queries
 * allocation entries whose source is one of the given ids and whose target organisation has a
 * control policy entry flagged FISFORBIDDEN = '1' for this form and source organisation.
 * UpdateDestOrgData reads the status field layout through GetOperateInfo and builds one log object
 * per allocation row. If no log id is given it creates an allocation log, then sends the
 * destination ids to ChangeStatus in batches of 100. ChangeStatus calls the set-status service and
 * reports each batch result to AllocateLogger. The createOrgFieldKey and useOrgFieldKey fields are
 * set by UpdateAllocateTable and read by IsCreateOrgUpdate.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;

namespace Kingdee.BOS.App.Core.BaseService
{
    /// <summary>
    /// 基础资料分配结果同步
    /// </summary>
    public class SyncAllocateStatus
    {
        /// <summary>
        /// 基础资料分配结果同步
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="formId"></param>
        /// <param name="ctx"></param>
        /// <param name="opType"></param>
        /// <param name="reStartTime"></param>
        /// <param name="syncCount"></param>
        /// <param name="allocateId"></param>
        /// <param name="usedTime"></param>
        public void UpdateAllocateTable(object[] ids, string formId, Context ctx, string opType, DateTime reStartTime, int syncCount = 0, long allocateId = 0, DateTime? usedTime = new DateTime?())
        {
            // An empty id array returns before any metadata is loaded, so no log is written.
            if (ids.Length <= 0)
                return;
            var metadataReader = new MetadataXmlReader(ctx);
            var metadata = (FormMetadata)metadataReader.Load(formId); 
            var businessinfo = metadata.BusinessInfo;
            var form = businessinfo.GetForm();
            // Both the create and use organisation fields must exist in the business info, because
            // PropertyName is read from them directly; the names are kept in fields for
            // IsCreateOrgUpdate.
            createOrgFieldKey = businessinfo.GetField(form.CreateOrgFieldKey).PropertyName;
            useOrgFieldKey = businessinfo.GetField(form.UseOrgFieldKey).PropertyName;
            // 判断该组织间分配策略是否为 组织内分配, 是则不进行数据处理
            if (!BaseDataField.CheckOrgSeprStrategyType(form.StrategyType.ToString()))
            {
                return;
            }

            BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
            // The loaded entities only supply their Id values to GetAllocateTable.
            var dataEntitys = businessDataReader.Load(ids.ToArray(), businessinfo.GetDynamicObjectType(), true);

            //查询单据分配对应源头单据及目标单据信息
            DataTable allocateDT = GetAllocateTable(form, dataEntitys, ctx);
            // When no allocation row matches a forbidden-policy target, nothing is logged and no
            // status changes.
            if(allocateDT.Rows.Count<=0)
                return;
            UpdateDestOrgData(form, allocateDT, ctx, opType, businessinfo, reStartTime,syncCount, allocateId, usedTime);
        }

        /// <summary>
        /// 获取操作信息
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="ctx"></param>
        /// <param name="opType"></param>
        /// <returns></returns>
        private StatusOperateInfo GetOperateInfo(string formId, Context ctx, string opType)
        {
            // Returned unfilled when the form has no FForbidStatus field, which leaves
            // DBFobidStatus empty; UpdateDestOrgData treats that as a reason to stop.
            StatusOperateInfo operateField = new StatusOperateInfo();
            var metadataReader = ServiceFactory.GetMetaDataService(ctx);
            var metadata = (FormMetadata)metadataReader.Load(ctx, formId);
            var businessinfo = metadata.BusinessInfo;
            //是否有禁用字段
            var statusField = businessinfo.GetField("FForbidStatus") as BillStatusField;
            if (statusField == null)
                return operateField;

            // opType is compared against each StatusValue, with the operation name "Enable" taken
            // as "A"; if none matches, the date, operator and clear settings stay unset.
            operateField.UpdateFobidStatusValue = opType == "Enable" ? "A" : opType;

            var items = statusField.StatusItems;
            // Only the first status item whose value matches is used, because the loop breaks
            // after it.
            foreach (var item in items)
            {
                if (item.StatusValue == operateField.UpdateFobidStatusValue)
                {
                    if (!String.IsNullOrWhiteSpace(item.OperationDateKey))
                    {
                        // The operation date and operator keys are turned into database column
                        // names; a key that names no field leaves the column unset.
                        Field opdateField = businessinfo.GetField(item.OperationDateKey);
                        if (opdateField != null)
                            operateField.DBOperateDate = opdateField.FieldName;
                    }
                    if (!String.IsNullOrWhiteSpace(item.OperationerKey))
                    {
                        Field opField = businessinfo.GetField(item.OperationerKey);
                        if (opField != null)
                            operateField.DBOperateKey = opField.FieldName;
                    }
                    operateField.IsClearOperationKey = item.IsClearOperationKey;
                    break;
                }
            }
            // The primary key name and type come from the first head entity in Entrys.
            foreach (Entity item in businessinfo.Entrys)
            {
                if (item is HeadEntity)
                {
                    operateField.DBPKName = item.EntryPkFieldName;
                    operateField.DBPKType = item.PkFieldType;
                    break;
                }
            }
            // Set only after the status field has been found, so a non-empty value means the form
            // supports status sync.
            operateField.DBFobidStatus = statusField.FieldName;
            return operateField;
        }
        /// <summary>
        /// 执行相关操作
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="saveDic"></param>
        /// <param name="indexMap"></param>
        /// <param name="type"></param>
        /// <param name="ctx"></param>
        /// <param name="businessInfo"></param>
        /// <param name="allocaLogId"></param>
        /// <param name="beginTime"></param>
        /// <param name="syncCount"></param>
        /// <param name="usedTime"></param>
        /// <param name="index"></param>
        private void ChangeStatus(List<object> datas,Dictionary<int,BeforeSaveObject> saveDic, Dictionary<int, int> indexMap, string type,Context ctx,BusinessInfo businessInfo, long allocaLogId, DateTime beginTime, int syncCount, DateTime? usedTime,int index)
        {
            // An empty batch returns without calling the status service or the logger.
            if (datas.Count == 0)
                return;
            var form = businessInfo.GetForm();

            //create opOption
            OperateOption option = OperateOption.Create();
            ListSelectedRowCollection srow = new ListSelectedRowCollection();
            List<KeyValuePair<object,object>> keyValuePairs = new List<KeyValuePair<object, object>>();
            HashSet<string> idsSet = new HashSet<string>();
            foreach (var item in datas)
            {
                // idsSet holds the string form of each id in the batch and is passed to the logger
                // together with the full saveDic.
                idsSet.Add(item.ToString());
                keyValuePairs.Add(new KeyValuePair<object, object>(item, ""));
                // The row index is the item's position within this batch, found by IndexOf, so a
                // repeated id gets the index of its first occurrence rather than its position in
                // the whole allocation table.
                srow.Add(new ListSelectedRow(item.ToString(), "", datas.IndexOf(item), form.Id));
            }
            option.SetBillOperationSelectedRows(srow);
            option.SetVariableValue("IsAutoForbid", true);
            IOperationResult operationResult;
            //设置禁用状态
            var setStatusService = ServiceFactory.GetSetStatusService(ctx);
            // type is "Enable" or "Forbid", as chosen by UpdateDestOrgData.
            operationResult = setStatusService.SetBillStatus(ctx, businessInfo, keyValuePairs, null, type, option);
            AllocateLogger.UpdateResult(operationResult, ctx, businessInfo.GetForm().Id, allocaLogId, beginTime, syncCount, saveDic, idsSet,usedTime,index);
        }

        /// <summary>
        /// 更新对应保存数据的禁用状态
        /// </summary>
        /// <param name="form"></param>
        /// <param name="allocateDT"></param>
        /// <param name="ctx"></param>
        /// <param name="opType"></param>
        /// <param name="businessinfo"></param>
        /// <param name="reStartTime"></param>
        /// <param name="syncCount"></param>
        /// <param name="allocateId"></param>
        /// <param name="usedTime"></param>
        private void UpdateDestOrgData(Form form, DataTable allocateDT, Context ctx, string opType, BusinessInfo businessinfo, DateTime reStartTime,int syncCount,long allocateId,DateTime? usedTime)
        {
            // Metadata is loaded again here through the metadata service rather than reused from
            // the caller.
            var operateInfo = GetOperateInfo(form.Id, ctx, opType);
            //如果FORBIDSTATE为空，直接返回
            if (string.IsNullOrWhiteSpace(operateInfo.DBFobidStatus))
            {
                Logger.Info("禁用同步", "禁用字段为FForbidStatus才能进行禁用同步！");
                return;
            }
            List<object> toBoSyncAllocateIds = new List<object>();
            Dictionary<int, int> indexMap = new Dictionary<int, int>();
            Dictionary<int, BeforeSaveObject> saveDic = new Dictionary<int, BeforeSaveObject>();
            foreach (DataRow row in allocateDT.Rows)
            {
                toBoSyncAllocateIds.Add(row["FDESTID"]);
                // Keys are the row positions in allocateDT, so the keys are unique and Add does
                // not throw. Convert.ToInt32 throws OverflowException for a destination id above
                // Int32.MaxValue, while saveDic keeps the id as a string.
                indexMap.Add(allocateDT.Rows.IndexOf(row), Convert.ToInt32(row["FDESTID"]));
                saveDic.Add(allocateDT.Rows.IndexOf(row), new BeforeSaveObject()
                {
                    PKValue = row["FDESTID"].ToString(),
                    ObjectTypeId = form.Id,
                    ObjectTypeName = form.Name,
                    CreateOrgId = Convert.ToInt64(row["FSOURCEORGID"]),
                    AllocatOrgId = Convert.ToInt64(row["FDESTORGID"])
                });
            }
            //allocateId至于同步列表才需要处理，每次传过来的分别更新即可
            if (allocateId == 0)
            {
                // A fresh run counts every allocation row as the sync total and opens a new log,
                // passing "4" when opType is "Enable" and "3" otherwise.
                syncCount = allocateDT.Rows.Count;
                allocateId = AllocateLogger.LogResult(ctx, businessinfo.GetForm().Id, allocateDT.Rows.ToArray<DataRow>(), businessinfo, opType == "Enable" ? "4" : "3");
            }
            //异常退出
            if (allocateId == 0)
                return;
            if (toBoSyncAllocateIds.Count > 0)
            {
                // curCount is cumulative and is passed as the index. For example, 250 rows give
                // calls at 100, 200 and then 250, with a final batch of 50 ids.
                var curCount = 0;
                List<object> ids = new List<object>();
                foreach (var item in toBoSyncAllocateIds)
                {
                    curCount++;
                    ids.Add(item);
                    if (ids.Count >= 100)
                    {
                        // The operation name is derived back from UpdateFobidStatusValue, so
                        // opType "Enable" sends "Enable" and any other opType sends "Forbid", even
                        // when no status item matched.
                        ChangeStatus(ids, saveDic, indexMap, operateInfo.UpdateFobidStatusValue == "A" ? "Enable" : "Forbid", ctx, businessinfo, allocateId, reStartTime, syncCount, usedTime, curCount);
                        // Clearing is possible because ChangeStatus copies the ids into its own
                        // collections before returning.
                        ids.Clear();
                    }
                }
                // Sends the remaining ids when the row count is not a multiple of 100.
                if (ids.Count > 0)
                {
                    ChangeStatus(ids, saveDic, indexMap, operateInfo.UpdateFobidStatusValue == "A" ? "Enable" : "Forbid", ctx, businessinfo, allocateId, reStartTime, syncCount, usedTime, curCount);
                }
            }
        }

        /// <summary>
        /// Returns true only when both organisation values are present and their Id values are
        /// equal.
        /// </summary>
        private bool IsCreateOrgUpdate(DynamicObject baseDataObj)
        {
            if (baseDataObj[createOrgFieldKey] == null || baseDataObj[useOrgFieldKey] == null)
            {
                return false;
            }
            long createOrgId = Convert.ToInt64((baseDataObj[createOrgFieldKey] as DynamicObject)["Id"]);
            long useOrgId = Convert.ToInt64((baseDataObj[useOrgFieldKey] as DynamicObject)["Id"]);
            if (createOrgId == useOrgId)
            {
                return true;
            }
            return false;
        }

        private string createOrgFieldKey;
        private string useOrgFieldKey;

        /// <summary>
        /// 查询单据分配关系，主单据与源头单据相等
        /// </summary>
        /// <param name="form">单据</param>
        /// <param name="dataEntitys">源头单据数据包</param>
        /// <param name="ctx">上下文信息</param>
        /// <returns></returns>
        private DataTable GetAllocateTable(Form form, DynamicObject[] dataEntitys, Context ctx)
        {
            string[] sourceIds = new string[dataEntitys.Length];
            for (int i = 0; i < dataEntitys.Length; i++)
            {
                // A null Id becomes an empty string so that the array has no null parameter
                // values.
                sourceIds[i] = (dataEntitys[i]["Id"]) == null ? "" : (dataEntitys[i]["Id"]).ToString();
            }

            // The cardinality hint uses the distinct id count, and the subquery it builds is
            // referenced as alias B with column FID.
            string subSql = StringUtils.GetSqlWithCardinality(sourceIds.Distinct().Count(), "@IDS", 2, false);//已经处理过优化问题，放心使用

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, sourceIds.Distinct().ToArray()));
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, form.Id));
            // An inner join returns an allocation entry once for each matching policy entry.
            // Ordering by FDestId makes the batches run in ascending destination id.
            string sql = String.Format(@"SELECT FEntryId,FSourceId,FDestId, FHeadSourceId,FTABLENAME,FSOURCEORGID,FDESTORGID FROM 
                (
                select FEntryId,FSourceId,FDestId, FHeadSourceId,FTABLENAME,FSOURCEORGID,FDESTORGID from {0} T0 
                where EXISTS ("+subSql+@" WHERE B.FID=T0.FSourceId) and FFORMID = @FFORMID 
                ) R JOIN T_ORG_BDCtrlTOrgEntry CO ON CO.FTARGETORGID=R.FDESTORGID AND CO.FISFORBIDDEN='1' JOIN T_ORG_BDCtrlPolicy CP 
                ON CO.FPOLICYID=CP.FPOLICYID  AND CP.FBASEDATATYPEID=@FFORMID AND CP.FCREATEORGID=R.FSOURCEORGID   
            ORDER BY R.FDestId", "T_ORG_BASEDATAALLOCATEENTRY");
            // Only the first result table is used.
            return Kingdee.BOS.App.Data.DBUtils.ExecuteDataSet(ctx, sql, paramList).Tables[0];
        }
    }
}
