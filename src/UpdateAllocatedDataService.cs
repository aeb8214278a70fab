/*
 * Repairs and resynchronises allocated base data: pending rows in T_ORG_BASEDATAALLOCATEENTRY
 * (FALLOCATEID 'X' or 'Y') link a source record to destination records. Run picks one form from
 * those rows, loads the source and destination business objects through form metadata, and
 * rewrites the destination entry tables' master-id column to the matching source entry ids where
 * FHeadSourceId is still blank. It then copies field values from each source to its destinations
 * under the organisation control policies, saves the destinations and issues further entry-table
 * updates. Last, it marks the handled rows so later runs skip them. Instance fields carry state
 * between these steps.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Scheduled job; the instance fields below are filled during one Run and then read by the
    /// later helper methods.
    /// </summary>
    public class UpdateAllocatedDataService : IScheduleService
    {
        /// <summary>
        /// Set by Run and used by every database call, so Run must assign it before any other
        /// method runs.
        /// </summary>
        private Context Context;
        /// <summary>
        /// Accumulates entry-table UPDATE statements across every source object in
        /// RepairAllocationData; UpdateDestOrgData runs them all together in batches of 500.
        /// </summary>
        private List<string> repairSqlStr = new List<string>();
        /// <summary>
        /// {0} takes the allocation table name; the four values are bound as named parameters.
        /// </summary>
        private const string insertBasedataAllocate = @" insert into {0} (FENTRYID, FPKID, FSOURCEID, FDESTID)
                values (@FENTRYID, @FPKID, @FSOURCEID, @FDESTID)";

        private const string updateBasedataAllocate = @" update {0} set FHeadSourceId = FSourceId where FFormId = @FFormId AND EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@IDS, ',',2)) B WHERE B.FID=FSourceId) AND EXISTS (SELECT 1 FROM TABLE(fn_StrSplit(@DESTIDS, ',',2)) C WHERE C.FID=FDestId) ";

        /// <summary>
        /// Entry point for the scheduler; the schedule argument is not read.
        /// </summary>
        public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            Context = ctx;

            UpdateAllocateTable();
        }

        /// <summary>
        /// Appends up to row pending rows of formId to rows. The query does not exclude rows
        /// already in the list, so the first row can appear twice; the hash sets in
        /// UpdateDestOrgData collapse such duplicate ids.
        /// </summary>
        private void AddRows(string formId, DataTable allocateCollection, int row, List<DataRow> rows)
        {
            // {1} is the row cap, for example "select top 20 ...", and {0} is the table name; only
            // the form id is a parameter.
            string sSqlSum = string.Format("select top {1} FEntryId,FSourceId,FDestId, FHeadSourceId, FFORMID from {0} where FFORMID = @FFORMID AND (FALLOCATEID = 'X' or FALLOCATEID = 'Y')",
                    "T_ORG_BASEDATAALLOCATEENTRY", row);
            DataTable dataTable = DBUtils.ExecuteDataSet(this.Context, sSqlSum,
                                new SqlParam("@FFORMID", DbType.String, formId)).Tables[0];

            foreach (DataRow item in dataTable.Rows)
            {
                rows.Add(item);
            }
        }

        /// <summary>
        /// Selects the form to process from the first pending row found, gathers a batch of that
        /// form's pending rows and hands them to UpdateDestOrgData.
        /// </summary>
        private void UpdateAllocateTable()
        {
            List<DataRow> rows = new List<DataRow>();
            // No FFORMID filter here, so any pending row decides which form this run handles.
            string sSqlSum = string.Format("select top 1 FEntryId,FSourceId,FDestId, FHeadSourceId, FFORMID from {0} where FALLOCATEID = 'X' or FALLOCATEID = 'Y'",
                    "T_ORG_BASEDATAALLOCATEENTRY");
            DataTable dataTable = DBUtils.ExecuteDataSet(this.Context, sSqlSum).Tables[0];
            // With no 'X' or 'Y' rows left there is nothing to do.
            if (dataTable.Rows.Count <= 0)
            {
                return;
            }

            rows.Add(dataTable.Rows[0]);
            // Every later query and the metadata load use this form id, so one run handles only
            // one form.
            string formId = dataTable.Rows[0]["FFORMID"].ToString();
            // Uses the server's local clock. Before 06:00 the batch is the first row plus up to 20
            // more; otherwise the first row plus up to 5.
            if (DateTime.Now.Hour < 6)
            {
                AddRows(formId, dataTable, 20, rows);
            }
            else
            {
                AddRows(formId, dataTable, 5, rows);
            }

            UpdateDestOrgData(formId, rows);

        }

        /// <summary>
        /// Cached form metadata, read again when the entry tables are walked after the save loop.
        /// </summary>
        private BusinessInfo BusinessInfo;

        /// <summary>
        /// Name of the master-id column that the generated UPDATE statements set.
        /// </summary>
        private string _mastIdFieldName;
        private string _pkIdFieldName;
        /// <summary>
        /// True when the form's primary key is a string, so ids must be quoted as SQL literals.
        /// </summary>
        private bool _isString;
        /// <summary>
        /// Drives the whole repair for one form. Steps run in order: load sources and destinations,
        /// repair the master ids of unrepaired links, copy fields per control policy and save,
        /// update entry tables from valueSetter's collected info, then mark the allocation rows.
        /// Any exception stops the later steps, leaving the rows pending.
        /// </summary>
        public void UpdateDestOrgData(string formId, List<DataRow> rows)
        {
            var reader = new MetadataXmlReader(Context);
            var fMeta = (FormMetadata)reader.Load(formId);
            // 获取业务元数据
            var businessInfo = fMeta.BusinessInfo;
            // 此次需要变更复制的主数据缓存起来
            this.BusinessInfo = fMeta.BusinessInfo;
            var entrys = businessInfo.Entrys;

            var layout = fMeta.GetLayoutInfo();
            // 动态属性
            var dynamicObjectType = businessInfo.GetDynamicObjectType();
            var pk = dynamicObjectType.PrimaryKey;

            // Distinct source ids; also passed as @IDS when FHeadSourceId is updated.
            var loadPks = new HashSet<string>();
            foreach (DataRow dataRow in rows)
            {
                loadPks.Add(dataRow["FSourceId"].ToString());
            }
            // 加载数据
            var sourceObjs = new BusinessDataReader(Context).Load(loadPks.ToArray(), dynamicObjectType);
            // Every FDestId in the batch, whether or not its source loaded; used to load
            // destinations and mark rows at the end.
            var needRepairRecords = new HashSet<string>();
            // Per source object, the destination ids it must be copied to; a repeated row adds the
            // same id twice, which only makes the later Exists check match again.
            var destRecordIdEntryIdMap = new Dictionary<DynamicObject, List<string>>();
            // Destinations whose allocation row has a blank FHeadSourceId and so need their entry
            // master ids rewritten.
            var repairDestIDs = new HashSet<string>();
            // Destination id to FEntryId of its first matching row; later rows for the same
            // destination keep the first value.
            var DestIdEntryIdMap = new Dictionary<string, string>();
            // Nested scan over rows and loaded sources. A row whose source did not load still adds
            // its destination to needRepairRecords, but to none of the maps.
            foreach (DataRow dataRow in rows)
            {
                string destId = dataRow["FDestId"].ToString();
                needRepairRecords.Add(destId);
                foreach (DynamicObject obj in sourceObjs)
                {
                    if (obj[pk].ToString() == dataRow["FSourceId"].ToString())
                    {
                        List<string> destIds;
                        if (!destRecordIdEntryIdMap.TryGetValue(obj, out destIds))
                        {
                            destIds = new List<string>();
                            destRecordIdEntryIdMap.Add(obj, destIds);
                        }

                        destIds.Add(destId);

                        if (string.IsNullOrWhiteSpace(dataRow["FHeadSourceId"].ToString()) && !repairDestIDs.Contains(destId))
                        {
                            repairDestIDs.Add(destId);
                        }

                        if (!DestIdEntryIdMap.ContainsKey(destId))
                        {
                            DestIdEntryIdMap.Add(destId, dataRow["FEntryId"].ToString());
                        }

                    }
                }
            }

            // Destinations load with the same form type as the sources, because both are records
            // of this one form.
            var _destrecords = new BusinessDataReader(Context).Load(needRepairRecords.ToArray(), businessInfo.GetDynamicObjectType());
            var form = BusinessInfo.GetForm();
            // These three values must be set before RepairAllocationData, because RepairEntry
            // reads _isString and _mastIdFieldName.
            _isString = form.PkFieldType == EnumPkFieldType.String;
            _mastIdFieldName = form.MasterPKFieldName;
            _pkIdFieldName = form.PkFieldName;
            var valueSetter = new ValueSetter();
            valueSetter.BusinessInfomation = businessInfo;
            valueSetter.CTX = Context;
            // Always the shared allocation table, whatever the form.
            valueSetter.AllocateTableName = GetAllocateTableName(businessInfo);
            // RepairAllocationData is passed all loaded destinations, and for each source visits
            // every one whose id is in repairDestIDs.
            foreach (var sourceObj in sourceObjs)
            {
                RepairAllocationData(sourceObj, _destrecords, businessInfo, repairDestIDs, valueSetter, DestIdEntryIdMap);
            }

            // Only when repair SQL exists are the repairs run and then the matching links flagged
            // through FHeadSourceId.
            if (repairSqlStr.Count > 0)
            {
                DBUtils.ExecuteBatch(Context, repairSqlStr, 500);

                // The update covers every row of this form whose source is in loadPks and whose
                // destination is in needRepairRecords, and so can include rows outside this batch.
                var updateSql = string.Format(updateBasedataAllocate, "T_ORG_BASEDATAALLOCATEENTRY");
                List<SqlParam> sqlParams = new List<SqlParam>
                    {
                        new SqlParam("@FFormId", DbType.String, businessInfo.GetForm().Id),
                        new SqlParam("@IDS", KDDbType.udt_varchartable, loadPks.ToArray()),
                        new SqlParam("@DESTIDS", KDDbType.udt_varchartable, needRepairRecords.ToArray())
                    };
                DBUtils.Execute(Context, updateSql, sqlParams);
            }

            foreach (DynamicObject sourceObj in sourceObjs)
            {
                // Sources that matched no batch row get no field copy or save.
                if (!destRecordIdEntryIdMap.ContainsKey(sourceObj))
                {
                    continue;
                }

                // 目标组织
                List<string> destRecords = destRecordIdEntryIdMap[sourceObj];

                var createOrgField = businessInfo.GetForm().CreateOrgFieldKey;
                var useOrgField = businessInfo.GetForm().UseOrgFieldKey;
                // This return ends the whole method, so the entry-table updates and
                // UpdateDestRecords are skipped and the rows stay pending.
                if (string.IsNullOrWhiteSpace(createOrgField) || string.IsNullOrWhiteSpace(useOrgField))
                {
                    return;
                }

                // Destination's use-organisation id property, for example a field property
                // "UseOrgId" gives "UseOrgId_Id".
                var useOrgIdProperty = businessInfo.GetField(useOrgField).PropertyName + "_Id";

                // 控制策略对象
                Dictionary<string, DynamicObject> controlObjs = new Dictionary<string, DynamicObject>();
                {
                    // Control policy rows for this source's master id, one set per source object.
                    var allocateControl = GetAllocateControl(formId,
                    businessInfo.RootTable.Entity.TableName, createOrgField,
                    useOrgField,
                    businessInfo.GetForm().MasterPKFieldName,
                    sourceObj[pk].ToString());
                    foreach (var obj in allocateControl)
                    {
                        // Key joins field key and target org, for example "FNAME_100001"; on
                        // duplicate keys the first row wins.
                        var key = obj["FKey"].ToString().ToUpperInvariant() + "_" + obj["FTARGETORGID"].ToString();
                        if (!controlObjs.ContainsKey(key))
                        {
                            controlObjs.Add(key, obj);
                        }
                    }
                }

                foreach (var targetObj in _destrecords)
                {
                    valueSetter.DestObj = targetObj;
                    // DestIdEntryIdMap holds only destinations whose source object was found;
                    // other loaded destinations are skipped here.
                    string entryId;
                    if (!DestIdEntryIdMap.TryGetValue(targetObj["Id"].ToString(), out entryId))
                    {
                        continue;
                    }
                    valueSetter.EntryId = entryId;
                    // Case-insensitive match, so only destinations linked to this source are
                    // changed.
                    if (destRecords.Exists(destId => StringUtils.EqualsIgnoreCase(destId, targetObj[pk].ToString())))
                    {
                        var LookUpFields = new List<ILookUpField>();
                        var LookUpIds = new List<long>();
                        foreach (var entry in entrys)
                        {
                            // 字段
                            foreach (var field in entry.Fields)
                            {
                                if (string.IsNullOrWhiteSpace(field.FieldName))
                                    continue;
                                var fieldProperty = layout.GetFieldAppearance(field.Key);
                                if (fieldProperty == null)
                                    continue;
                                // Same key form as controlObjs, built from the destination's use
                                // organisation.
                                var key = field.Key.ToUpperInvariant() + "_" + targetObj[useOrgIdProperty].ToString();
                                DynamicObject control;
                                // A field is handled only when no policy row exists for this field
                                // and organisation, or the row has FLocked "1"; an unlocked policy
                                // row leaves the field as it is.
                                if (!controlObjs.TryGetValue(key, out control) || control["FLocked"].ToString() == "1")
                                {
                                    //  分配策略过滤掉的组织   也要从源头集合中排除
                                    if (field is ILookUpField && ((ILookUpField)field).LookUpObject != null && BaseDataField.CheckOrgSeprStrategyType(((ILookUpField)field).LookUpObject.StrategyType))
                                    {
                                        // Org-separated lookup fields without an org field name or
                                        // master id field name are skipped entirely.
                                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(((ILookUpField)field).LookUpObject.OrgFieldName) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(((ILookUpField)field).LookUpObject.MasterIdFieldName))
                                        {
                                            continue;
                                        }
                                        LookUpFields.Add(((ILookUpField)field));
                                        // LookUpIds runs parallel to LookUpFields: index n holds
                                        // the destination's use org for field n.
                                        LookUpIds.Add(Convert.ToInt64(targetObj[useOrgIdProperty]));
                                        continue;
                                    }
                                    // All other fields are passed to SetObjValue with destination
                                    // first, then source.
                                    valueSetter.SetObjValue(targetObj, sourceObj, field);
                                }
                            }
                        }

                        valueSetter.LookUpFields = LookUpFields;
                        // LookUpFields must be assigned before these calls.
                        valueSetter.DealEntityAlloctionInfo();

                        valueSetter.DealILookUpField(LookUpFields, targetObj, Context, LookUpIds, businessInfo, sourceObj);

                        // 检查分录序号是否需要调整
                        valueSetter.SetEntrySeqs(sourceObj, targetObj, businessInfo);
                    }
                }
                // Save runs once per source object and each time saves all loaded destinations,
                // including those not linked to this source.
                if (_destrecords.Length > 0)
                {
                    var service = ServiceHelper.GetService<ISaveService>();
                    service.Save(Context, _destrecords);
                }
            }

            // Entry allocation info gathered by valueSetter during the copy loop, keyed by entry
            // table name.
            var allocateEntityDics = valueSetter.EntryCollectionDic;
            var entryUpdates = new List<string>();
            foreach (var item in BusinessInfo.Entrys)
            {
                // Only entry tables are handled here; head and sub-head tables are skipped.
                if (item is SubHeadEntity || item is HeadEntity)
                {
                    continue;
                }
                var tableName = item.TableName;

                if (item.SchemaType != Kingdee.BOS.Core.Enums.SchemaTypeEnum.EntryTable)
                {
                    continue;
                }

                valueSetter.RepairEntryTable(tableName, null, null);
                // A table with no recorded info produces no update, though RepairEntryTable has
                // already been called for it.
                if (!string.IsNullOrWhiteSpace(tableName) && allocateEntityDics.TryGetValue(item.TableName, out List<AllocateInfo> infos))
                {
                    foreach (var info in infos)
                    {
                        var fromId = info.SourceId;
                        // Quoting doubles any single quote, for example ab'c becomes 'ab''c';
                        // numeric ids stay bare.
                        if (_isString)
                        {
                            fromId = string.Format("'{0}'", fromId.Replace("'", "''"));
                        }

                        var toId = info.DestId;
                        if (_isString)
                        {
                            toId = string.Format("'{0}'", toId.Replace("'", "''"));
                        }
                        // Sets the destination entry's master-id column to the source entry id,
                        // for example " update T_X set FMASTERID = 101 where FENTRYID = 205".
                        entryUpdates.Add(string.Format(" update {0} set {1} = {2} where {3} = {4}",
                            tableName, _mastIdFieldName, fromId, item.EntryPkFieldName, toId));
                    }
                }
            }

            // Runs before the entry updates, so the rows are marked even if that batch later
            // fails.
            UpdateDestRecords(needRepairRecords, businessInfo);
            if (entryUpdates.Count == 0)
            {
                return;
            }

            DBUtils.ExecuteBatch(Context, entryUpdates, 500);


        }

        /// <summary>
        /// Builds an empty table whose four string columns mirror the insertBasedataAllocate column
        /// list.
        /// </summary>
        private DataTable CreateDataTable(string entryAlloctionTable)
        {
            return new DataTable(entryAlloctionTable)
            {
                Columns = {
                    CreateDataColumn("FENTRYID", typeof(string)),
                    CreateDataColumn("FPKID", typeof(string)),
                    CreateDataColumn("FSOURCEID", typeof(string)),
                    CreateDataColumn("FDESTID", typeof(string))
                }
            };
        }

        private DataColumn CreateDataColumn(string strColumnName, Type type)
        {
            return new DataColumn(strColumnName, type);
        }

        /// <summary>
        /// Collects repair SQL into repairSqlStr for destinations in needRepairRecords; the caller
        /// passes repairDestIDs here. Head entities are skipped, and sub-entries are skipped at
        /// this level because RepairEntry reaches them through their parent entry.
        /// </summary>
        private void RepairAllocationData(DynamicObject sourceObj, DynamicObject[] targetObjs, BusinessInfo businessInfo, HashSet<string> needRepairRecords, ValueSetter valueSetter, Dictionary<string, string> DestIdEntryIdMap)
        {
            foreach (var dynamicObj in targetObjs)
            {
                var destId = dynamicObj["Id"].ToString();
                if (!needRepairRecords.Contains(destId))
                {
                    continue;
                }

                // Every destination in the set came from a matched row, so this lookup finds an
                // entry id.
                valueSetter.EntryId = DestIdEntryIdMap[dynamicObj["Id"].ToString()];
                foreach (var entity in businessInfo.Entrys)
                {
                    if (entity is SubHeadEntity || entity is HeadEntity || entity is SubEntryEntity)
                    {
                        continue;
                    }

                    repairSqlStr.AddRange(RepairEntry(sourceObj, dynamicObj, valueSetter, entity, true));
                }
            }
        }

        private List<string> RepairSubEntry(DynamicObject sourceObj, DynamicObject targetObj, EntryEntity entity, ValueSetter valueSetter)
        {
            var sqls = new List<string>();
            foreach (var child in entity.ChildEntitys)
            {
                sqls.AddRange(RepairEntry(sourceObj, targetObj, valueSetter, child, false));
            }
            return sqls;
        }

        /// <summary>
        /// Pairs source and target entry rows by position and emits one UPDATE per pair that sets
        /// the target's master-id column to the source row id. With hasChild true it recurses once
        /// into child entities of each pair; the recursive call passes false, so only one sub level
        /// is visited.
        /// </summary>
        private List<string> RepairEntry(DynamicObject sourceObj, DynamicObject targetObj, ValueSetter valueSetter, Entity entity, bool hasChild)
        {
            var sqls = new List<string>();
            // 单据体动态属性
            DynamicObjectCollection sourceEntryObjs = sourceObj[entity.DynamicProperty] as DynamicObjectCollection;
            DynamicObjectCollection targetEntryObjs = targetObj[entity.DynamicProperty] as DynamicObjectCollection;
            // Only positions in both collections are paired, for example 3 source rows and 2
            // target rows give 2 updates.
            var length = sourceEntryObjs.Count > targetEntryObjs.Count ? targetEntryObjs.Count : sourceEntryObjs.Count;
            // 分录表
            var entryName = entity.TableName;
            // Non-table entities yield no SQL and never reach RepairEntryTable.
            if (entity.SchemaType != Kingdee.BOS.Core.Enums.SchemaTypeEnum.EntryTable)
            {
                return sqls;
            }
            valueSetter.RepairEntryTable(entryName, null, null);
            if (string.IsNullOrWhiteSpace(entryName))
            {
                return sqls;
            }

            // Pairs missing a row or an Id are skipped without shifting the later pairings.
            for (int i = 0; i < length; i++)
            {
                if (sourceEntryObjs[i] != null && sourceEntryObjs[i]["Id"] != null && targetEntryObjs[i] != null && targetEntryObjs[i]["Id"] != null)
                {
                    var from = sourceEntryObjs[i]["Id"].ToString();
                    if (_isString)
                    {
                        from = string.Format("'{0}'", from.Replace("'", "''"));
                    }

                    var to = targetEntryObjs[i]["Id"].ToString();
                    if (_isString)
                    {
                        to = string.Format("'{0}'", to.Replace("'", "''"));
                    }

                    // Same statement shape as the entry updates in UpdateDestOrgData.
                    sqls.Add(string.Format(" update {0} set {1} = {2} where {3} = {4}",
                        entryName, _mastIdFieldName, from, entity.EntryPkFieldName, to));

                    if (hasChild)
                    {
                        sqls.AddRange(RepairSubEntry(sourceEntryObjs[i], targetEntryObjs[i], entity as EntryEntity, valueSetter));
                    }
                }
            }
            return sqls;
        }

        /// <summary>
        /// Returns one fixed table name; the argument is not read.
        /// </summary>
        private string GetAllocateTableName(BusinessInfo businessinfo)
        {
            return "T_ORG_BASEDATAALLOCATEENTRY";
        }

        /// <summary>
        /// 获取指定目标表下的单据内容
        /// </summary>
        private DynamicObjectCollection GetAllocateControl(string formId, string bdTable, string createOrg, string useOrg, string masterField, string pkId)
        {
            // Joins policy property rows, target orgs, policies and the form's own table. It keeps
            // records of the form whose master field equals pkId, whose create org owns the policy
            // and whose use org is the target org. Table and column names are concatenated from
            // metadata; only the form id and pk are parameters.
            string ssql = @"SELECT t1.FKey, t2.FTARGETORGID, t3.FCreateOrgID, t1.FLocked FROM t_org_bdctrlpropentry t1
                                            join t_org_bdctrltorgentry t2 on t1.FTargetOrgEntryID = t2.FTargetOrgEntryID
                                            join t_org_bdctrlPolicy t3 on t2.FPolicyID=t3.FPolicyID  join " + bdTable + " t4 on t3.FCreateOrgID = t4." + createOrg + " WHERE t2.FTARGETORGID = t4." + useOrg
                                + " and t3.FBaseDataTypeID=@formId and t4." + masterField + " = @pkId";

            // Both values are bound as strings, including numeric pks.
            var formIdParams = new SqlParam("@formId", DbType.String, formId);
            var pkIdParams = new SqlParam("@pkId", DbType.String, pkId);
            return DBUtils.ExecuteDynamicObject(Context, ssql, null, null, CommandType.Text, new[] { formIdParams, pkIdParams });
        }

        /// <summary>
        /// Marks the processed destinations of this form: 'X' becomes 'C' and 'Y' becomes empty, so
        /// neither value is picked up again by UpdateAllocateTable.
        /// </summary>
        private void UpdateDestRecords(HashSet<string> DestObjIds, BusinessInfo businessinfo)
        {
            // An empty set would send an empty id list to both statements, so it returns first.
            if (DestObjIds.Count == 0)
            {
                return;
            }

            // Only rows still at 'X' change; the 'Y' rows are handled by the second statement.
            string ssql = string.Format(" UPDATE {0} SET FALLOCATEID = 'C' where FFORMID = @FFormId and FDESTID in (SELECT B.FID FROM TABLE(fn_StrSplit(@IDS, ',',2)) B) and FALLOCATEID = 'X' ",
                "T_ORG_BASEDATAALLOCATEENTRY");
            DBUtils.Execute(Context, ssql, new List<SqlParam>
                {
                    new SqlParam("@FFormId", DbType.String, businessinfo.GetForm().Id),
                    new SqlParam("@IDS", KDDbType.udt_varchartable, DestObjIds.ToArray())
                });

            // Separate from the first update so each flag gets its own final value.
            ssql = string.Format(" UPDATE {0} SET FALLOCATEID = '' where FFORMID = @FFormId and FDESTID in (SELECT B.FID FROM TABLE(fn_StrSplit(@IDS, ',',2)) B) and FALLOCATEID = 'Y' ",
                "T_ORG_BASEDATAALLOCATEENTRY");
            DBUtils.Execute(Context, ssql, new List<SqlParam>
                {
                    new SqlParam("@FFormId", DbType.String, businessinfo.GetForm().Id),
                    new SqlParam("@IDS", KDDbType.udt_varchartable, DestObjIds.ToArray())
                });
        }
    }
}
