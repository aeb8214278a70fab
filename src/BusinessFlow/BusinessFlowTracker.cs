/*
 * Records which target rows were created from which source rows, and keeps a set of flow instances
 * that group those links. Each public operation follows the same path. It reads the stored
 * snapshot for the incoming sheets and diffs the two into added, edited and deleted rows.
 * ApplyPrivate then turns that diff into new instances and an updated tracker collection. These
 * are saved, the DoWriteBack hook runs, and the current sheets are saved as the new snapshot.
 * Callers must set Context, TargetBusinessInfo, LinkEntity, Option and OperationNumber before
 * calling an operation. Every record created in one tracker's lifetime is stamped with the same
 * SystemTime.
 */
using Kingdee.BOS.App.Core.BusinessFlow.Repositories;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    /// <summary>
    /// The generic argument only fixes the identifier type used by the sheet, row and snapshot
    /// classes; the database work is delegated to the injected IBusinessFlowTrackerDbService for
    /// that same type.
    /// </summary>
    internal class BusinessFlowTracker<T> where T : Kingdee.BOS.BusinessEntity.BusinessFlow.IDbIdentifier<T>
    {
        /// <summary>
        /// Flow definitions keyed by the metadata Id returned from the loader, not by the row's
        /// FId. LoadRefrenceFlows adds to this map on every call and nothing in this class clears
        /// it.
        /// </summary>
        protected Dictionary<string, FlowElement> _dctFlows;

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so these two types are
        /// built by the first tracker constructed for a given T and reused by later ones.
        /// </summary>
        protected static BusinessEntity.BusinessFlow.BusinessFlowInstanceType _freeFlowInstanceType;

        protected static BusinessEntity.BusinessFlow.BusinessFlowTrackerType _freeFlowTrackerType;

        /// <summary>
        /// Assigned only by Delete, which stores the snapshot it read so that derived write-back
        /// code can see the rows being removed.
        /// </summary>
        protected BusinessEntity.BusinessFlow.Sheets<T> SnapshotHis;

        public Context Context { get; set; }

        /// <summary>
        /// ValidateStatus reads the BW_ConvertStatusKey and BW_DicIdAndStatus variables from here.
        /// </summary>
        public OperateOption Option { get; set; }

        /// <summary>
        /// ApplyPrivate compares this with the Add and Save operation names to decide whether to
        /// query rows pushed from deleted rows.
        /// </summary>
        public string OperationNumber { get; set; }

        public ReserveContext ReserveContext { get; set; }

        /// <summary>
        /// Used to resolve the source bill-number field, the status field, the primary key name and
        /// the form id, and to parse the entities passed to Delete.
        /// </summary>
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// Supplies ParentEntityKey for Delete and SrcBillNoKey for reading the first bill number
        /// of a new instance.
        /// </summary>
        public Kingdee.BOS.Core.Metadata.EntityElement.LinkEntity LinkEntity { get; set; }

        /// <summary>
        /// 事件插件代理对象
        /// </summary>
        internal BusinessFlowServicePlugInProxy EventsProxy { get; set; }

        public IBusinessFlowTrackerDbService<T> DbService { get; private set; }

        public List<WriteBackRuleElement> WriteBackRules { get; set; }

        public DateTime SystemTime { get; set; }

        /// <summary>
        /// Draft sets this before diffing, because SyncRow copies snapshot write-back rules only
        /// for Draft. The other operations set it after ApplyPrivate so that it is in place when
        /// DoWriteBack runs.
        /// </summary>
        public BusinessEntity.BusinessFlow.WriteBackOpType CurrWriteBackOpType { get; private set; }

        // 数据库中的快照，用于列表删除
        public Dictionary<long, DynamicObject> DeleteRows { get; set; }

        /// <summary>
        /// 单据是否是草稿标记
        /// </summary>
        public Dictionary<string, bool> DraftBills { get; set; }

        /// <summary>
        /// ValidateStatus searches these objects by their "Id" property to find bill numbers for
        /// its error message.
        /// </summary>
        public DynamicObject[] DataObjects { get; set; }

        /// <summary>
        /// 记录源单启用网控的检查结果
        /// </summary>
        public List<NetworkCtrlResult> NetWorkCtrlResults { get; set; }

        /// <summary>
        /// 网控配置
        /// </summary>
        internal BFNetworkCtrlRequest BFNetworkCtrlRequest { get; set; }

        /// <summary>
        /// 操作结束后是否释放获取的key
        /// </summary>
        public bool IsReleaseAfterOperation { get; set; }

        /// <summary>
        /// Overwritten by every ApplyPrivate call: it is true when at least one existing tracker
        /// row was loaded for the rows being processed.
        /// </summary>
        protected bool ExistHisBfInstance { get; set; }

        /// <summary>
        /// Set in WriteDataToDB just before DoWriteBack, so overrides can read the instances and
        /// tracker rows that were saved.
        /// </summary>
        protected BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection BFNewInstCollection { get; set; }

        protected BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection BfTackerCollection { get; set; }

        /// <summary>
        /// Only the database service is required here. The remaining inputs are assigned through
        /// properties before an operation is called.
        /// </summary>
        public BusinessFlowTracker(IBusinessFlowTrackerDbService<T> dbService)
        {
            if (dbService == null)
            {
                throw new ArgumentNullException("dbService");
            }
            this._dctFlows = new Dictionary<string, FlowElement>();
            this.DbService = dbService;

            // Both descriptors are built over the same three table names; one describes instance
            // records and the other describes tracker records.
            if (_freeFlowTrackerType == null)
            {
                _freeFlowTrackerType = new BusinessEntity.BusinessFlow.BusinessFlowTrackerType(
                    "T_BF_Instance",
                    "T_BF_InstanceEntry",
                    "T_BF_InstanceAmount");
            }

            if (_freeFlowInstanceType == null)
            {
                _freeFlowInstanceType = new BusinessEntity.BusinessFlow.BusinessFlowInstanceType(
                    "T_BF_Instance",
                    "T_BF_InstanceEntry",
                    "T_BF_InstanceAmount");
            }

            // Taken once, so every instance, entity, tracker and amount row created by this
            // tracker carries the same timestamp.
            SystemTime = DateTime.Now;
            DeleteRows = new Dictionary<long, DynamicObject>();
            DraftBills = new Dictionary<string, bool>();
            // Starts as true and is recomputed from the loaded tracker rows on each ApplyPrivate
            // call.
            ExistHisBfInstance = true;
        }

        /// <summary>
        /// Records links for a draft. Unlike the other operations, it saves tracker rows and the
        /// snapshot directly, so DoWriteBack never runs, and it does not load flow definitions.
        /// </summary>
        public void Draft(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            ValidateArgs(sheets);

            if (sheets.Count == 0)
            {
                return;
            }

            // Must happen before Sync, because SyncRow copies the snapshot's write-back rules onto
            // matching current rows only when the type is Draft.
            this.CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.Draft;

            // The snapshot holds the sheets as they were last saved. Sync compares the incoming
            // sheets against it.
            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, sheets);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed
                = this.Sync(sheets, snapshot);

            // When nothing was added, edited or deleted, neither tracker rows nor the snapshot are
            // written.
            if (this.NoArticulationRows(aed))
            {
                return;
            }

            // May throw a KDException when a bill with audit write-back rules changed status in
            // the database since it was loaded.
            this.ValidateStatus(sheets, snapshot);

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows =
                this.ApplyPrivate(aed, newInstances);

            // New instances and the updated tracker collection are saved before the snapshot, so
            // the snapshot reflects links that were already written.
            this.SaveBusinessFlowTrackerRows(newInstances, businessFlowTrackerRows);
            this.SaveSnapshot(sheets, snapshot);
        }

        /// <summary>
        /// Full save path: the same diff and status check as Draft, followed by WriteDataToDB,
        /// which also runs the write-back hook.
        /// </summary>
        public void Save(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            ValidateArgs(sheets);

            if (sheets.Count == 0)
            {
                return;
            }

            // Fills _dctFlows with the flow definitions named by the rows' FId values before the
            // links are built.
            LoadRefrenceFlows(sheets);

            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, sheets);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed
                = this.Sync(sheets, snapshot);

            if (this.NoArticulationRows(aed))
            {
                return;
            }

            this.ValidateStatus(sheets, snapshot);

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows =
                this.ApplyPrivate(aed, newInstances);

            // Set only after ApplyPrivate, so the diff above ran with whatever type the tracker
            // held before this call.
            this.CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.Save;

            this.WriteDataToDB(newInstances, businessFlowTrackerRows, sheets, snapshot, aed);
        }

        /// <summary>
        /// Removes all links of the given bills. Every snapshot row becomes a deleted row, there
        /// are no added or edited rows, and an empty sheet set is saved as the new snapshot.
        /// </summary>
        public void Delete(string[] ids, DynamicObject[] dataObjects)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            // Parses the passed data objects against the target form so that the entity rows named
            // by LinkEntity.ParentEntityKey can be matched to snapshot rows by primary key.
            ExtendedDataEntitySet setDE = new ExtendedDataEntitySet();
            setDE.Parse(dataObjects, this.TargetBusinessInfo);
            ExtendedDataEntity[] itemsDE = setDE.FindByEntityKey(this.LinkEntity.ParentEntityKey);
            Dictionary<long, DynamicObject> dctPkValToObject = new Dictionary<long, DynamicObject>();
            if (itemsDE != null)
            {
                foreach (ExtendedDataEntity item in itemsDE)
                {
                    if (item.DataEntity != null)
                    {
                        // The first property of each entity row is converted to Int64 and used as
                        // the key; a later row with the same value replaces an earlier one.
                        dctPkValToObject[Convert.ToInt64(item.DataEntity[0])] = item.DataEntity;
                    }
                }
            }
            // Reads the snapshot by id alone, because Delete receives no current sheets to compare
            // against.
            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, ids);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed = new BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>>();

            Kingdee.BOS.Collections.Generic.ForWriteList<BusinessEntity.BusinessFlow.Row<T>> deleteList = aed.DeleteList;
            foreach (BusinessEntity.BusinessFlow.Sheet<T> sheet in snapshot)
            {
                bool isDraft = false;
                // A bill is treated as a draft only when DraftBills has an entry for the sheet Id
                // and that entry is true; a missing entry counts as not a draft.
                if (this.DraftBills.TryGetValue(sheet.Id, out isDraft) && isDraft)
                {
                    // 草稿单据的行设置为删除状态
                    foreach (BusinessEntity.BusinessFlow.Row<T> row in sheet.Rows)
                    {
                        row.RowStatus = 4;
                    }
                }
                deleteList.AddRange(sheet.Rows);


                // Gives each deleted row, and each of its write-back rules, the live entity that
                // matches the row's EId, so that write-back code works on the data being deleted
                // rather than on the snapshot alone.
                if (dctPkValToObject.Count > 0)
                {
                    foreach (BusinessEntity.BusinessFlow.Row<T> row in sheet.Rows)
                    {
                        DynamicObject srcObject = null;
                        if (dctPkValToObject.TryGetValue(row.Id.EId,out srcObject))
                        {
                            row.DataEntity = srcObject;
                            foreach (var rt in row.WRules)
                            {
                                rt.TargetDataEntity = srcObject;
                            }
                        }
                    }
                }
            }

            // With an empty snapshot the delete list is empty and nothing is written.
            if (NoArticulationRows(aed))
            {
                return;
            }

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            // A null instance collection is passed because only added rows create instances; with
            // only deleted rows the internal map stays empty and the null collection is never
            // used.
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows = this.ApplyPrivate(aed, null);

            CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.Delete;
            // An empty sheet set is saved as the snapshot, with the DbList copied from the old
            // snapshot by SaveSnapshot.
            BusinessEntity.BusinessFlow.Sheets<T> sheets = new BusinessEntity.BusinessFlow.Sheets<T>();
            this.SnapshotHis = snapshot;
            this.WriteDataToDB(newInstances, businessFlowTrackerRows, sheets, snapshot, aed);
        }

        /// <summary>
        /// Same flow as Save, but ValidateArgs and ValidateStatus are not called.
        /// </summary>
        public void Audit(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            if (sheets.Count == 0)
            {
                return;
            }

            LoadRefrenceFlows(sheets);

            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, sheets);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed
                = this.Sync(sheets, snapshot);

            if (this.NoArticulationRows(aed))
            {
                return;
            }

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows =
                this.ApplyPrivate(aed, newInstances);

            CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.Audit;

            this.WriteDataToDB(newInstances, businessFlowTrackerRows, sheets, snapshot, aed);
        }

        /// <summary>
        /// Same flow as Audit, with the UnAudit write-back type.
        /// </summary>
        public void UnAudit(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            if (sheets.Count == 0)
            {
                return;
            }

            LoadRefrenceFlows(sheets);

            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, sheets);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed
                = this.Sync(sheets, snapshot);

            if (this.NoArticulationRows(aed))
            {
                return;
            }

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows =
                this.ApplyPrivate(aed, newInstances);

            CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.UnAudit;

            this.WriteDataToDB(newInstances, businessFlowTrackerRows, sheets, snapshot, aed);
        }

        /// <summary>
        /// Same flow as Audit, with the Cancel write-back type.
        /// </summary>
        public void Cancel(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            if (sheets.Count == 0)
            {
                return;
            }

            LoadRefrenceFlows(sheets);
            BusinessEntity.BusinessFlow.Sheets<T> snapshot = this.DbService.ReadSnapshot(this.Context, sheets);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed
                = this.Sync(sheets, snapshot);

            if (this.NoArticulationRows(aed))
            {
                return;
            }

            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances = new BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection businessFlowTrackerRows = this.ApplyPrivate(aed, newInstances);

            CurrWriteBackOpType = BusinessEntity.BusinessFlow.WriteBackOpType.Cancel;

            this.WriteDataToDB(newInstances, businessFlowTrackerRows, sheets, snapshot, aed);
        }

        #region 需要子类实现写回
        /// <summary>
        /// Empty hook. WriteDataToDB calls it after tracker rows are saved and before the snapshot
        /// is saved, so overrides see the stored links, and BFNewInstCollection and
        /// BfTackerCollection are already set.
        /// </summary>
        internal virtual void DoWriteBack(BusinessEntity.BusinessFlow.Sheets<T> sheets,
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed)
        {
        }
        #endregion

        /// <summary>
        /// 根据aed集合逐行分析产生/修改/删除关联关系行，并写入到newInstances和trackerRows
        /// </summary>
        /// <param name="aed"></param>
        /// <param name="newInstances"></param>
        /// <returns></returns>
        private BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection ApplyPrivate(
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed,
            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances)
        {
            // Maps an instance key from BuildNewInstanceKey to the new instance, so that several
            // added rows that share a root or branch and a flow land in one instance.
            Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowInstance> dctNewInstances
                = new Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowInstance>();
            // Loads tracker rows for the source rows of added and edited rows and the target rows
            // of edited and deleted rows. The returned collection is the working set: the loop
            // below adds rows to it and removes rows from it, and the whole set is returned and
            // saved.
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows
                = this.ReadBusinessFlowTrackerRows(aed);

            if (trackerRows.Count > 0)
            {
                this.ExistHisBfInstance = true;
            }
            else
            {
                this.ExistHisBfInstance = false;
            }

            //此处用IgnoreCase判断新老sid.CIds相等，因为老的sids是从关联关系中读出来（target cid从数据库中返回的），可能为大写
            //而新的sids是从前端传过来的，可能为小写
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByTarget
                = new Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>(
                    StringComparer.OrdinalIgnoreCase);

            //key=表名，value=删除行的Id
            Dictionary<string, List<long>> dctDelSLinkIds = new Dictionary<string, List<long>>(
                    StringComparer.OrdinalIgnoreCase);

            // Table name to the row ids returned by GetPushEntityRows for that table. Deleted rows
            // listed here keep their tracker rows.
            Dictionary<string, HashSet<long>> dctDelPushRows = new Dictionary<string, HashSet<long>>(
                    StringComparer.OrdinalIgnoreCase);

            // Target CId to the tracker rows recreated by ModifyBusinessFlowTrackers. It uses the
            // default case-sensitive comparer, unlike the index above.
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctChangeTrackerKeyByTarget
                = new Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>();

            // Cache for GetNoDupRoutes: source CId to its incoming trackers grouped by SourceCId,
            // so added rows that share a source row reuse one grouping.
            Dictionary<string, Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>> dctTrackerKeyBySource
                = new Dictionary<string, Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>>();

            // Existing amount rows keyed "targetCId;sourceCId", for snapshot rows that carry no
            // amounts. When two trackers share a key, the later one wins.
            Dictionary<string, DynamicObjectCollection> dctHisAmount = new Dictionary<string, DynamicObjectCollection>();
            //key = targetCId;sourceCId
            foreach (BusinessEntity.BusinessFlow.BusinessFlowTracker ff in trackerRows)
            {
                // Tracker rows without an instance are left out of every index, so they are never
                // chosen as routes or matched for removal, but they stay in the returned
                // collection.
                if (ff.Instance != null)
                {
                    List<BusinessEntity.BusinessFlow.BusinessFlowTracker> rt;
                    var key = ff.TargetCId;
                    if (!dctTrackerKeyByTarget.TryGetValue(key, out rt))
                    {
                        rt = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                        dctTrackerKeyByTarget[key] = rt;
                    }
                    rt.Add(ff);

                    if (ff.AmountEntity.Count > 0)
                    {
                        dctHisAmount[ff.TargetCId + ";" + ff.SourceCId] = ff.AmountEntity;
                    }
                }
            }

            // Added rows with no source id are skipped, so they get neither a tracker row nor an
            // instance.
            foreach (BusinessEntity.BusinessFlow.Row<T> addRow in aed.AddList)
            {
                if (addRow.SId != null)
                {
                    this.AddBusinessFlowTrackers(dctNewInstances, addRow, trackerRows, dctTrackerKeyByTarget, ref dctTrackerKeyBySource);
                }
            }

            foreach (Tuple<BusinessEntity.BusinessFlow.Row<T>, BusinessEntity.BusinessFlow.Row<T>> editRow in aed.EditList)
            {
                List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTrackers = null;
                // The lookup uses the edited row's source CId, so the master ids collected here
                // come from the trackers that lead into the source row.
                if (!dctTrackerKeyByTarget.TryGetValue(editRow.Item1.SId.CId, out sourceTrackers))
                {
                    sourceTrackers = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                }

                foreach (var tracker in sourceTrackers)
                {
                    string masterId = tracker.Instance.MasterId;
                    if (!editRow.Item1.SourceInstanceMasters.Contains(masterId))
                    {
                        editRow.Item1.SourceInstanceMasters.Add(masterId);
                    }
                }

                // Item2 is the snapshot row. When it has no amounts, they are rebuilt from the
                // stored tracker rows, so that NeedModifyArticulationRow compares against real
                // history instead of treating every current amount as added.
                if (editRow.Item2.SAmounts.Count == 0)
                {
                    FillHisAmount(editRow.Item2, dctHisAmount);//兼容逻辑
                }

                this.ModifyBusinessFlowTrackers(editRow, trackerRows, dctTrackerKeyByTarget, ref dctChangeTrackerKeyByTarget);
            }

            //用修改后的关联关系行替换按目标行记录的原关联关系行
            if (dctChangeTrackerKeyByTarget.Count > 0)
            {
                foreach (var kv in dctChangeTrackerKeyByTarget)
                {
                    var targetId = kv.Key;
                    // Only targets that already had an entry are replaced. Their list then holds
                    // just the recreated trackers, so the delete pass below finds the new tracker
                    // objects instead of the removed ones.
                    if (dctTrackerKeyByTarget.ContainsKey(targetId))
                    {
                        dctTrackerKeyByTarget[targetId] = dctChangeTrackerKeyByTarget[targetId];
                    }
                }
            }

            //非新增、保存操作时，查询被删除行中的下推生成行
            if (OperationNumber != FormOperationEnum.Add.ToString()
                && OperationNumber != FormOperationEnum.Save.ToString())
            {
                // Groups the ids of deleted rows by table, for example two rows of table T1 and
                // one of T2 give {T1: [a, b], T2: [c]}, so each table needs one repository query.
                foreach (var masterDeleteItem in aed.DeleteList)
                {
                    if (!dctDelSLinkIds.ContainsKey(masterDeleteItem.Id.Tbl))
                    {
                        dctDelSLinkIds[masterDeleteItem.Id.Tbl] = new List<long>();
                    }

                    dctDelSLinkIds[masterDeleteItem.Id.Tbl].Add(masterDeleteItem.Id.EId);
                }

                if (dctDelSLinkIds.Count > 0)
                {
                    foreach (var item in dctDelSLinkIds)
                    {
                        // A repository is created per table, and its result replaces any earlier
                        // entry for that table.
                        var repo = new BFHisDataRepository(this.Context);
                        dctDelPushRows[item.Key] = repo.GetPushEntityRows(item.Key, item.Value);
                    }
                }
            }

            foreach (BusinessEntity.BusinessFlow.Row<T> deleteRow in aed.DeleteList)
            {
                List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTrackers = null;
                // Looks up trackers whose target is the deleted row itself, unlike the edit loop,
                // which looks at the row's source.
                if (!dctTrackerKeyByTarget.TryGetValue(deleteRow.Id.CId, out sourceTrackers))
                {
                    sourceTrackers = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                }

                foreach (var tracker in sourceTrackers)
                {
                    string masterId = tracker.Instance.MasterId;
                    if (!deleteRow.SourceInstanceMasters.Contains(masterId))
                    {
                        deleteRow.SourceInstanceMasters.Add(masterId);
                    }
                }

                if (deleteRow.SAmounts.Count == 0)
                {
                    FillHisAmount(deleteRow, dctHisAmount);//兼容逻辑
                }

                // Removes matching tracker rows from the working collection, except for deleted
                // rows that appear in dctDelPushRows.
                this.DeleteBusinessFlowTrackers(deleteRow, trackerRows, dctTrackerKeyByTarget, dctDelPushRows);
            }

            // Only this loop reads newInstances. Delete passes null, but it never adds rows, so
            // the map is empty there.
            foreach (KeyValuePair<string, BusinessEntity.BusinessFlow.BusinessFlowInstance> item in dctNewInstances)
            {
                newInstances.Add(item.Value);
            }

            return trackerRows;
        }

        /// <summary>
        /// Rebuilds SAmount entries on a snapshot row from the amount rows of the stored tracker
        /// that links this row's target CId to its source CId. Does nothing when there is no such
        /// tracker.
        /// </summary>
        private void FillHisAmount(BusinessEntity.BusinessFlow.Row<T> wRow
            , Dictionary<string, DynamicObjectCollection> dicAmount)
        {
            //兼容逻辑
            string tCIdAndSCId = wRow.Id.CId + ";" + wRow.SId.CId;
            // The key is built in the same "targetCId;sourceCId" format that ApplyPrivate uses to
            // fill the map, for example "T1;S1".
            if (dicAmount.ContainsKey(tCIdAndSCId))
            {
                foreach (var wAmountDataObj in dicAmount[tCIdAndSCId])
                {
                    var wAmount = new BusinessEntity.BusinessFlow.SAmount
                    {
                        SFld = ObjectUtils.Object2String(wAmountDataObj["SourceField"]),
                        TFld = ObjectUtils.Object2String(wAmountDataObj["TargetField"]),
                        Val = ObjectUtils.ToDecimal(wAmountDataObj["Amount"], 0)
                    };
                    wRow.SAmounts.Add(wAmount);
                }
            }
        }

        /// <summary>
        /// 将newInstances和trackerRows写入到数据库
        /// 同时调用DoWriteBack执行反写，并保存快照
        /// </summary>
        /// <param name="newInstances"></param>
        /// <param name="trackerRows"></param>
        private void WriteDataToDB(
            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection newInstances,
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows,
            BusinessEntity.BusinessFlow.Sheets<T> sheets,
            BusinessEntity.BusinessFlow.Sheets<T> snapshot,
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed)
        {
            // Order matters: links are persisted first, then exposed to DoWriteBack through the
            // two properties, and the snapshot is saved last.
            this.SaveBusinessFlowTrackerRows(newInstances, trackerRows);

            this.BFNewInstCollection = newInstances;
            this.BfTackerCollection = trackerRows;

            this.DoWriteBack(sheets, aed);

            this.SaveSnapshot(sheets, snapshot);
        }

        #region Articulation 相关数据库操作

        /// <summary>
        /// 为新增的关联行，在instances/trackerRows中增加对应数据
        /// </summary>
        /// <param name="dctNewInstances"></param>
        /// <param name="articulationRow"></param>
        /// <param name="trackerRows"></param>
        private void AddBusinessFlowTrackers(
            Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowInstance> dctNewInstances,
            BusinessEntity.BusinessFlow.Row<T> articulationRow,
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows,
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByTarget,
            ref Dictionary<string, Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>> dctTrackerKeyBySource
            )
        {
            //取源单行上不冲突的路由，并按实例分组
            List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTrackers = this.GetNoDupRoutes(articulationRow, dctTrackerKeyByTarget,ref dctTrackerKeyBySource);
            // Trackers are grouped by InstanceId. Several routes from one instance therefore give
            // a single join or a single branch, and duplicate routes returned by GetNoDupRoutes
            // collapse into one group.
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByInstance =
                new Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>();

            foreach (var tracker in sourceTrackers)
            {
                List<BusinessEntity.BusinessFlow.BusinessFlowTracker> trackers = null;
                string keyInstanceId = tracker.InstanceId;

                dctTrackerKeyByInstance.TryGetValue(keyInstanceId, out trackers);

                if (trackers == null)
                {
                    trackers = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                    dctTrackerKeyByInstance.Add(keyInstanceId, trackers);
                }

                trackers.Add(tracker);
            }

            // FId is trimmed and null is treated as empty, so a row with no flow matches instances
            // whose FlowId is null or blank.
            string trackerFlowId = articulationRow.FId == null ? string.Empty : articulationRow.FId.Trim();

            // When the source row has no incoming trackers, the link starts a new root instance,
            // whose first entity points at the source row.
            if (dctTrackerKeyByInstance.Count == 0)
            {
                this.AddNewBusinessFlowInstance(dctNewInstances, articulationRow, trackerFlowId, null);
            }
            else
            {
                foreach (KeyValuePair<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> pair in dctTrackerKeyByInstance)
                {
                    List<BusinessEntity.BusinessFlow.BusinessFlowTracker> frt = pair.Value;
                    // The first tracker stands for its instance group. All trackers in a group
                    // share the instance id, so any of them gives the same instance.
                    BusinessEntity.BusinessFlow.BusinessFlowTrackerRefInstance instance = frt[0].Instance;

                    string instanceId = instance.FlowId;

                    string normalizedInstanceId = instanceId == null ? string.Empty : instanceId.Trim();
                    // For example, a row with FId " F1 " and an instance with FlowId "f1" match
                    // after trimming and ignoring case, so the link joins that instance. If the
                    // instance has FlowId "F2", a branch instance is built instead.
                    if (StringUtils.EqualsIgnoreCase(trackerFlowId, normalizedInstanceId))
                    {
                        // 流程相同，关联行加入该实例
                        this.AddNewBusinessFlowTracker(
                            trackerRows,
                            articulationRow,
                            pair.Key);
                    }
                    else
                    {
                        // 流程不同，建立新的分支实例
                        this.AddNewBusinessFlowInstance(dctNewInstances,
                            articulationRow, trackerFlowId, frt[0]);
                    }

                    // The source instance's master id is recorded on the row whether it joined the
                    // instance or branched from it. No duplicate check is made here.
                    articulationRow.SourceInstanceMasters.Add(instance.MasterId);
                }
            }
        }

        /// <summary>
        /// 获取在articulationRow.SId.Cid上不冲突的源单路由
        /// </summary>
        /// <param name="articulationRow"></param>
        /// <param name="dctTrackerKeyByTarget"></param>
        /// <returns></returns>
        private List<BusinessEntity.BusinessFlow.BusinessFlowTracker> GetNoDupRoutes(
            BusinessEntity.BusinessFlow.Row<T> articulationRow,
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByTarget,
            ref Dictionary<string, Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>> dctTrackerKeyBySource)
        {
            var sId = articulationRow.SId.CId;

            // The grouping for a source CId is built once and cached in dctTrackerKeyBySource;
            // later added rows with the same source CId reuse it.
            if (!dctTrackerKeyBySource.TryGetValue(sId, out  Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> sourceTrackerGroups))
            {
                if (!dctTrackerKeyByTarget.TryGetValue(sId, out List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTracker))
                {
                    sourceTracker = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                }

                sourceTrackerGroups = GroupBySCId(sourceTracker);

                dctTrackerKeyBySource[sId] = sourceTrackerGroups;
            }

            string flowId = articulationRow.FId == null ? string.Empty : articulationRow.FId.Trim();

            List<BusinessEntity.BusinessFlow.BusinessFlowTracker> nonConflictRoutes = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
            foreach (var cFlows in sourceTrackerGroups)
            {
                Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowTracker> noDupSourceTrackers = new Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowTracker>();

                var cRoutes = cFlows.Value;

                // A group with a single tracker is taken as is, without the flow matching below.
                if (cRoutes.Count == 1)
                {
                    this.AddTrackerToList(noDupSourceTrackers, cRoutes[0]);
                    nonConflictRoutes.AddRange(noDupSourceTrackers.Values.ToList());
                    continue;
                }

                // Collects the parent instance ids named by the instances in this group. A tracker
                // whose own instance appears here has a child instance in the same group, so only
                // the leaf branches are kept.
                HashSet<string> nf = new HashSet<string>();
                foreach (var r in cRoutes)
                {
                    var ir = r.Instance;
                    var irFid = ir.SourceId == null ? string.Empty : ir.SourceId.Trim();
                    if (!string.IsNullOrWhiteSpace(irFid)
                        && !nf.Contains(irFid))
                    {
                        nf.Add(irFid);
                    }
                }

                // Compares InstanceId to parent ids with a case-sensitive HashSet, while the
                // parent lookup below ignores case.
                foreach (var tracker in cRoutes)
                {
                    if (nf.Contains(tracker.InstanceId))
                    {
                        continue;
                    }

                    this.AddTrackerToList(noDupSourceTrackers, tracker);
                }

                // 流程不同时，若来源实例的流程相同，则取来源实例的路由
                var noDup = noDupSourceTrackers.Select(p => p.Value).ToList();
                // Example: tracker t1 in instance A with flow F1, and t2 in instance B with flow
                // F2 and source A. A is a parent, so only t2 remains. A row with flow F2 takes t2.
                // A row with flow F1 takes t1 instead, because B's parent A has the matching flow.
                foreach (var r in noDup)
                {
                    string insFlowId = r.Instance.FlowId == null ? string.Empty : r.Instance.FlowId.Trim();
                    if (StringUtils.EqualsIgnoreCase(flowId, insFlowId))
                    {
                        nonConflictRoutes.Add(r);
                    }
                    else
                    {
                        var sourceId = r.Instance.SourceId == null ? string.Empty : r.Instance.SourceId.Trim();
                        if (!string.IsNullOrWhiteSpace(sourceId))
                        {
                            // The parent is found only among the trackers of this group. If the
                            // parent has no tracker here, or its flow differs as well, the leaf
                            // tracker is kept.
                            var tp = cRoutes.FirstOrDefault(x => StringUtils.EqualsIgnoreCase(x.Instance.Id, sourceId));
                            if (tp != null)
                            {
                                var parentFlowId = tp.Instance.FlowId == null ? string.Empty : tp.Instance.FlowId.Trim();
                                if (StringUtils.EqualsIgnoreCase(flowId, parentFlowId))
                                {
                                    nonConflictRoutes.Add(tp);
                                    continue;
                                }
                            }
                        }

                        // With no matching flow on the leaf or its parent, the leaf is still
                        // returned, and AddBusinessFlowTrackers later branches a new instance from
                        // it.
                        nonConflictRoutes.Add(r);
                    }
                }
            }

            return nonConflictRoutes;
        }

        /// <summary>
        /// 路由分组 按SCId
        /// </summary>
        /// <param name="sourceTrackers"></param>
        /// <returns></returns>
        private Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> GroupBySCId(List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTrackers)
        {
            // Groups trackers by SourceCId using case-sensitive keys. The single-element branch
            // gives the same result as the loop.
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> result = new Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>>();
            if (sourceTrackers.Count == 1)
            {
                BusinessEntity.BusinessFlow.BusinessFlowTracker row = sourceTrackers[0];
                var list = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                list.Add(row);
                result[row.SourceCId] = list;
            }
            else
            {
                foreach (var row in sourceTrackers)
                {
                    List<BusinessEntity.BusinessFlow.BusinessFlowTracker> list = null;
                    var sCId = row.SourceCId;
                    if (!result.TryGetValue(sCId, out list))
                    {
                        list = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                        result[sCId] = list;
                    }

                    list.Add(row);
                }
            }

            return result;
        }

        private void AddTrackerToList(
            Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowTracker> noDupSourceTrackers,
            BusinessEntity.BusinessFlow.BusinessFlowTracker tracker)
        {
            // Keeps the first tracker seen for each tracker Id and ignores later ones with the
            // same Id.
            if (!noDupSourceTrackers.ContainsKey(tracker.Id))
            {
                noDupSourceTrackers.Add(tracker.Id, tracker);
            }
        }

        /// <summary>
        /// 两个TRACKER是否“相通”
        /// </summary>
        /// <param name="trackerA"></param>
        /// <param name="trackerB"></param>
        /// <returns></returns>
        private bool TrackerIsDup(BusinessEntity.BusinessFlow.BusinessFlowTracker trackerA,
                   BusinessEntity.BusinessFlow.BusinessFlowTracker trackerB)
        {
            // 同一对象不算重复
            if (trackerA.Equals(trackerB))
            {
                return false;
            }

            // Apart from being the same object, two trackers count as duplicates only when source
            // table and target table (both ignoring case), source id and target id all match.
            if (!StringUtils.EqualsIgnoreCase(trackerA.SourceTableName, trackerB.SourceTableName))
            {
                return false;
            }

            if (!trackerA.SourceId.Equals(trackerB.SourceId))
            {
                return false;
            }

            if (!StringUtils.EqualsIgnoreCase(trackerA.TargetTableName, trackerB.TargetTableName))
            {
                return false;
            }

            if (!trackerA.TargetId.Equals(trackerB.TargetId))
            {
                return false;
            }

            return true;
        }

        private void AddNewBusinessFlowInstance(
            Dictionary<string, BusinessEntity.BusinessFlow.BusinessFlowInstance> dctNewInstances,
            BusinessEntity.BusinessFlow.Row<T> articulationRow,
            string flowId,
            BusinessEntity.BusinessFlow.BusinessFlowTracker sourceTracker
            )
        {
            // Reuses an instance created earlier in this ApplyPrivate pass when the key matches;
            // otherwise it builds one with its first-node entity.
            BusinessEntity.BusinessFlow.BusinessFlowInstance instance = null;
            var key = BuildNewInstanceKey(articulationRow, flowId, sourceTracker);
            if (!dctNewInstances.TryGetValue(key, out instance))
            {
                instance = BuildNewInstance(articulationRow, flowId, sourceTracker);
                dctNewInstances[key] = instance;
            }

            // Every call appends one entity for this link, with the row's amounts, so an instance
            // shared by two added rows ends up with one first node and two link entities.
            var item = new BusinessEntity.BusinessFlow.BusinessFlowInstanceEntity(
                    _freeFlowInstanceType.EntityType.CreateInstance() as DynamicObject);
            item.SourceTableName = articulationRow.SId.Tbl;
            item.SourceId = articulationRow.SId.EId;
            item.TargetTableName = articulationRow.Id.Tbl;
            item.TargetId = articulationRow.Id.EId;
            item.LineId = articulationRow.LId;
            item.CreateTime = SystemTime;

            this.AddSAmountsToInstance(item, articulationRow.SAmounts);
            instance.Entity.Add(item.DataEntity);
        }

        private BusinessEntity.BusinessFlow.BusinessFlowInstance BuildNewInstance(BusinessEntity.BusinessFlow.Row<T> articulationRow,
            string flowId,
            BusinessEntity.BusinessFlow.BusinessFlowTracker sourceTracker)
        {
            // Builds the instance header and its first-node entity. The entity for the current
            // link is appended by the caller.
            BusinessEntity.BusinessFlow.BusinessFlowInstance instance = null;
            // 创建一个新的关联关系
            instance = new BusinessEntity.BusinessFlow.BusinessFlowInstance(
                       _freeFlowInstanceType.CreateInstance() as DynamicObject);

            instance.FlowId = flowId;

            //根据源单表名从表定义(T_BF_TableDefine)中取首单的表单ID
            BusinessEntity.BusinessFlow.TableDefine tblDef = this.LoadTableDefine(articulationRow.SId.Tbl);
            // Throws when the source table has no table definition, which stops the whole
            // operation.
            if (tblDef == null)
            {
                string message = string.Format(ResManager.LoadKDString("关联数据包中表名为{0}在表定义(T_BF_TableDefine)中不存在。", "002002030035386", SubSystemType.BOS, new object[0]), articulationRow.SId.Tbl);
                throw new KDException("TableDefine", message);
            }

            instance.FirstFormId = tblDef.FormId;

            long billId = 0;
            string billNo = string.Empty;
            // The first bill id and number come from the added row's link data and entity, even
            // for a branch instance.
            ReadBillIdAndNo(articulationRow, out billId, out billNo);
            instance.FirstBillId = billId;
            instance.FirstBillNo = billNo;

            // StartTime is stored as SystemTime's string form, using the current culture's default
            // format.
            instance.StartTime = SystemTime.ToString();
            instance.Status = "A";

            // A root instance has no source tracker, so its first node has an empty source table
            // and source id 0, and it targets the source row.
            if (sourceTracker == null)
            {
                // 最上游单据没有来源源单，通过sid中获取相关信息
                var entity = new BusinessEntity.BusinessFlow.BusinessFlowInstanceEntity(
                        _freeFlowInstanceType.EntityType.CreateInstance() as DynamicObject);
                entity.SourceTableName = string.Empty;
                entity.SourceId = 0;
                entity.TargetTableName = articulationRow.SId.Tbl;
                entity.TargetId = articulationRow.SId.EId;
                entity.FirstNode = true;
                entity.CreateTime = SystemTime;
                instance.Entity.Add(entity.DataEntity);
            }
            else
            {
                // A branch points back at the instance it came from and keeps that instance's
                // MasterId. Its first node copies that tracker's source and targets the current
                // row's source row.
                instance.SourceId = sourceTracker.InstanceId;
                instance.MasterId = sourceTracker.Instance.MasterId;

                var entity = new BusinessEntity.BusinessFlow.BusinessFlowInstanceEntity(
                        _freeFlowInstanceType.EntityType.CreateInstance() as DynamicObject);
                entity.SourceTableName = sourceTracker.SourceTableName;
                entity.SourceId = sourceTracker.SourceId;
                entity.TargetTableName = articulationRow.SId.Tbl;
                entity.TargetId = articulationRow.SId.EId;
                entity.FirstNode = true;
                entity.CreateTime = SystemTime;
                instance.Entity.Add(entity.DataEntity);
            }

            return instance;
        }

        private string BuildNewInstanceKey(
            BusinessEntity.BusinessFlow.Row<T> articulationRow,
            string flowId,
            BusinessEntity.BusinessFlow.BusinessFlowTracker sourceTracker)
        {
            // Root example: with SId.CId "S1" and flow "F1", the key is ",,,S1,F1". Branch
            // example: with instance I1, SourceCId "SC", TargetCId "TC" and flow F1, the key is
            // "I1,SC,TC,F1". Because of this, rows from one source row on the same flow share one
            // new instance.
            string firstInstanceId = "";
            string sourceCId = ",";
            string targetCId = articulationRow.SId.CId;
            if (sourceTracker != null)
            {
                firstInstanceId = sourceTracker.InstanceId;
                sourceCId = sourceTracker.SourceCId;
                targetCId = sourceTracker.TargetCId;
            }
            // For a branch, TargetCId comes from a tracker found under the row's source CId, so it
            // names the same source row, possibly in a different letter case.
            string key = string.Format("{0},{1},{2},{3}", firstInstanceId, sourceCId, targetCId, flowId);
            return key;
        }

        /// <summary>
        /// Copies each carried amount into a new amount row of the tracker, stamped with SystemTime
        /// and without an Id.
        /// </summary>
        private void AddSAmountsToTracker(BusinessEntity.BusinessFlow.BusinessFlowTracker newTracker, BusinessEntity.BusinessFlow.SAmounts samounts)
        {
            foreach (BusinessEntity.BusinessFlow.SAmount samount in samounts)
            {
                BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount amount
                    = new BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount(
                        _freeFlowTrackerType.AmountEntityType.CreateInstance() as DynamicObject);
                amount.SourceField = samount.SFld;
                amount.TargetField = samount.TFld;
                amount.Amount = samount.Val;
                amount.CreateTime = SystemTime;

                newTracker.AmountEntity.Add(amount.DataEntity);
            }
        }

        /// <summary>
        /// Same copy as AddSAmountsToTracker, but into an instance entity's amount rows.
        /// </summary>
        private void AddSAmountsToInstance(BusinessEntity.BusinessFlow.BusinessFlowInstanceEntity newInstanceRoute,
            BusinessEntity.BusinessFlow.SAmounts samounts)
        {
            foreach (BusinessEntity.BusinessFlow.SAmount samount in samounts)
            {
                BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount amount
                    = new BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount(
                        _freeFlowTrackerType.AmountEntityType.CreateInstance() as DynamicObject);
                amount.SourceField = samount.SFld;
                amount.TargetField = samount.TFld;
                amount.Amount = samount.Val;
                amount.CreateTime = SystemTime;

                newInstanceRoute.AmountEntity.Add(amount.DataEntity);
            }
        }

        /// <summary>
        /// A new metadata reader is created for each call.
        /// </summary>
        private BusinessEntity.BusinessFlow.TableDefine LoadTableDefine(string tableNumber)
        {
            BusinessFlowMetadataReader mdReader = new BusinessFlowMetadataReader(this.Context);

            return mdReader.GetTableDefine(tableNumber);
        }

        private void ReadBillIdAndNo(
                    BusinessEntity.BusinessFlow.Row<T> articulationRow,
                    out long billId,
                    out string billNo)
        {
            // Convert.ToInt64 returns 0 when SBillId is null and throws when the value cannot be
            // converted.
            billId = Convert.ToInt64(articulationRow.DataLinkEntity["SBillId"]);
            billNo = string.Empty;
            // Without a configured source bill-number key, the number stays empty.
            if (string.IsNullOrWhiteSpace(LinkEntity.SrcBillNoKey))
            {
                billNo = string.Empty;
                return;
            }

            Field billNoField = this.TargetBusinessInfo.GetField(LinkEntity.SrcBillNoKey);
            if (billNoField != null)
            {
                // If the field's value is not a string, the as cast leaves billNo null.
                billNo = billNoField.DynamicProperty.GetValue(
                    articulationRow.DataEntity) as string;
            }
        }

        private BusinessEntity.BusinessFlow.BusinessFlowTracker AddNewBusinessFlowTracker(
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows,
            BusinessEntity.BusinessFlow.Row<T> articulationRow,
            string instanceId)
        {
            // The new tracker joins an existing instance and is added to the working collection
            // that SaveBusinessFlowTrackerRows later saves.
            BusinessEntity.BusinessFlow.BusinessFlowTracker newTracker
                = new BusinessEntity.BusinessFlow.BusinessFlowTracker(
                    _freeFlowTrackerType.CreateInstance() as DynamicObject);
            newTracker.InstanceId = instanceId;
            newTracker.LineId = articulationRow.LId;
            newTracker.SourceTableName = articulationRow.SId.Tbl;
            newTracker.SourceId = articulationRow.SId.EId;
            newTracker.TargetTableName = articulationRow.Id.Tbl;
            newTracker.TargetId = articulationRow.Id.EId;
            newTracker.CreateTime = SystemTime;

            this.AddSAmountsToTracker(newTracker, articulationRow.SAmounts);

            trackerRows.Add(newTracker);

            return newTracker;
        }

        private void ModifyBusinessFlowTrackers(
                    Tuple<BusinessEntity.BusinessFlow.Row<T>, BusinessEntity.BusinessFlow.Row<T>> editItem,
                    BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows,
                    Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByTarget,
                    ref Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctChangeTrackerKeyByTarget)
        {
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.SAmount> amountsAed = null;
            // Exits early when the carried amounts have neither changed fields nor changed values,
            // so the stored trackers stay as they are.
            if (!this.NeedModifyArticulationRow(editItem, out amountsAed))
            {
                return;
            }

            //取出所有targetId的 instances
            List<BusinessEntity.BusinessFlow.BusinessFlowTracker> routes = null;
            // Trackers are looked up by the edited row's own CId, that is, the trackers that lead
            // into this target row.
            if (!dctTrackerKeyByTarget.TryGetValue(editItem.Item1.Id.CId, out routes))
            {
                routes = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
            }

            var allNewRoutes = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
            foreach (var route in routes)
            {
                bool theTracker = true;
                // 只替换规则相同的部分
                if (!StringUtils.EqualsIgnoreCase(route.SourceCId, editItem.Item1.SId.CId))
                {
                    theTracker = false;
                }
                else if (theTracker)
                {
                    // A tracker that comes from the same source CId is replaced by a new one with
                    // the current amounts in the same instance, and its FirstNode flag is kept.
                    // Trackers from other sources are left in the collection and are not added to
                    // the replacement list.
                    var newRoute = this.AddNewBusinessFlowTracker(trackerRows, editItem.Item1, route.InstanceId);
                    newRoute.FirstNode = route.FirstNode;
                    trackerRows.Remove(route);
                    allNewRoutes.Add(newRoute);
                }
            }

            //记录修改后的关联关系行，按目标行归集
            List<BusinessEntity.BusinessFlow.BusinessFlowTracker> trackers = null;
            // Replacement trackers from several edits of the same target row are collected under
            // one key.
            if (!dctChangeTrackerKeyByTarget.TryGetValue(editItem.Item1.Id.CId, out trackers))
            {
                trackers = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
                dctChangeTrackerKeyByTarget[editItem.Item1.Id.CId] = trackers;
            }
            trackers.AddRange(allNewRoutes);
        }

        private bool NeedModifyArticulationRow(Tuple<BusinessEntity.BusinessFlow.Row<T>, BusinessEntity.BusinessFlow.Row<T>> editItem,
            out BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.SAmount> aed)
        {
            // Compares current amounts (Item1) against snapshot amounts (Item2) by source and
            // target field.
            aed = SyncArticulationSourceAmount(editItem.Item1.SAmounts, editItem.Item2.SAmounts);
            if (aed.AddList.Count == 0
                && aed.DeleteList.Count == 0)
            {

                // Only matched pairs remain here. The general path of SyncArticulationSourceAmount
                // lists every match even when its value is unchanged, so values are compared
                // below.
                if (aed.EditList.Count == 0)
                {
                    return false;
                }

                //数值都未变化时不需要修改
                bool equalsAmounts = true;
                // Example: current {Qty→Qty: 6} against history {Qty→Qty: 5} gives one edit pair
                // with different values, so the row is modified. At 5 against 5 it is not.
                foreach (var v in aed.EditList)
                {
                    if (v.Item1.Val != v.Item2.Val)
                    {
                        equalsAmounts = false;
                        break;
                    }
                }

                if (equalsAmounts)
                {
                    return false;
                }
            }


            return true;
        }

        private void AddSAmountToTracker(BusinessEntity.BusinessFlow.BusinessFlowTracker trackerRow, BusinessEntity.BusinessFlow.SAmount samount)
        {
            // Unlike AddSAmountsToTracker, this gives the new amount row an Id taken from the
            // database sequence, fetching one value per call.
            Contracts.IDBService dbService = ServiceHelper.GetService<IDBService>();

            BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount newAmount
                = new BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount(
                    _freeFlowTrackerType.AmountEntityType.CreateInstance() as DynamicObject);
            newAmount.Id = dbService.GetSequenceString(1)[0];

            newAmount.SourceField = samount.SFld;
            newAmount.TargetField = samount.TFld;
            newAmount.Amount = samount.Val;
            newAmount.CreateTime = SystemTime;

            trackerRow.AmountEntity.Add(newAmount.DataEntity);
        }

        /// <summary>
        /// True when source table and target table (trimmed, ignoring case), source id and target
        /// id match the row's SId and Id.
        /// </summary>
        private bool IsThisTrackerRow(
            BusinessEntity.BusinessFlow.BusinessFlowTracker trackerRow,
            BusinessEntity.BusinessFlow.Row<T> row)
        {
            // 由于关联关系行包含二级属性，对于同一个关系行，二级属性可能是不同的
            // 比如funcId/masterId等，所以不能以此为条件找Row
            if (StringUtils.EqualsIgnoreCase(trackerRow.SourceTableName.Trim(), row.SId.Tbl)
                    && trackerRow.SourceId.Equals(row.SId.EId)
                    && StringUtils.EqualsIgnoreCase(trackerRow.TargetTableName.Trim(), row.Id.Tbl)
                    && trackerRow.TargetId.Equals(row.Id.EId))
            {
                return true;
            }

            return false;
        }

        private BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount FindTrackerAmount(
            BusinessEntity.BusinessFlow.BusinessFlowTracker trackerRow,
            BusinessEntity.BusinessFlow.SAmount samount)
        {
            // Blank field names count as empty. For example, an amount with SFld " " and TFld
            // "Qty" matches a stored row with a null source field and target field "qty". Returns
            // null when nothing matches.
            string sField = string.IsNullOrWhiteSpace(samount.SFld) ? string.Empty : samount.SFld.Trim();
            string tField = string.IsNullOrWhiteSpace(samount.TFld) ? string.Empty : samount.TFld.Trim();
            BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount amount = null;
            foreach (DynamicObject amountDyObject in trackerRow.AmountEntity)
            {
                BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount itAmount
                    = new BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount(amountDyObject);

                string itSField = string.IsNullOrWhiteSpace(itAmount.SourceField) ? string.Empty : itAmount.SourceField.Trim();
                string itTField = string.IsNullOrWhiteSpace(itAmount.TargetField) ? string.Empty : itAmount.TargetField.Trim();

                if (StringUtils.EqualsIgnoreCase(sField, itSField)
                    && StringUtils.EqualsIgnoreCase(tField, itTField))
                {
                    amount = itAmount;
                    break;
                }
            }

            return amount;
        }

        private void DeleteBusinessFlowTrackers(
            BusinessEntity.BusinessFlow.Row<T> deleteItem,
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows,
            Dictionary<string, List<BusinessEntity.BusinessFlow.BusinessFlowTracker>> dctTrackerKeyByTarget,
            Dictionary<string, HashSet<long>> dctDelPushRows)
        {
            // 取出所有targetId的 instances
            List<BusinessEntity.BusinessFlow.BusinessFlowTracker> sourceTrackers = null;

            // A deleted row with no indexed trackers, or one listed among the pushed rows of its
            // table, gets an empty list, so none of its tracker rows are removed.
            if (!dctTrackerKeyByTarget.TryGetValue(deleteItem.Id.CId, out sourceTrackers)
                || (dctDelPushRows != null && dctDelPushRows.ContainsKey(deleteItem.Id.Tbl) && dctDelPushRows[deleteItem.Id.Tbl].Contains(deleteItem.Id.EId)
                ))
            {
                sourceTrackers = new List<BusinessEntity.BusinessFlow.BusinessFlowTracker>();
            }

            foreach (BusinessEntity.BusinessFlow.BusinessFlowTracker trackerRow in sourceTrackers)
            {
                // 由于关联关系行包含二级属性，对于同一个关系行，二级属性可能是不同的
                // 比如funcId/masterId等，所以不能以此为条件找Row
                if (StringUtils.EqualsIgnoreCase(trackerRow.SourceTableName.Trim(), deleteItem.SId.Tbl)
                        && trackerRow.SourceId.Equals(deleteItem.SId.EId)
                        && StringUtils.EqualsIgnoreCase(trackerRow.TargetTableName.Trim(), deleteItem.Id.Tbl)
                        && trackerRow.TargetId.Equals(deleteItem.Id.EId))
                {
                    trackerRows.Remove(trackerRow);
                }
            }
        }

        /// <summary>
        /// 读取受影响的关联关系行
        /// </summary>
        /// <param name="aed"></param>
        /// <returns></returns>
        private BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection ReadBusinessFlowTrackerRows(
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed)
        {
            // When there are no added, edited or deleted rows, the database is not queried.
            Dictionary<string, HashSet<long>> needLoad = GetNeedLoadTableNumberAndId(aed);

            if (needLoad.Count == 0)
            {
                return new BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection();
            }

            // The read runs inside a SessionScope, which is disposed as soon as the collection is
            // returned.
            using (var sessionScope = new SessionScope())
            {
                BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackerRows
                   = this.DbService.ReadBusinessFlowTrackerRows(this.Context, _freeFlowTrackerType, needLoad);

                return trackerRows;
            }
        }

        /// <summary>
        /// 分析哪些路由头需要加载
        /// </summary>
        /// <param name="aed"></param>
        /// <returns></returns>
        private Dictionary<string, HashSet<long>> GetNeedLoadTableNumberAndId(
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed)
        {
            // Keys are table names and values are row ids. For example, an added row with SId (T1,
            // 5) and a deleted row with Id (T2, 9) give {T1: {5}, T2: {9}}.
            Dictionary<string, HashSet<long>> needLoad = new Dictionary<string, HashSet<long>>();

            HashSet<long> ids = null;

            // For added rows only the source row is loaded, because the new link joins or branches
            // from the trackers that lead into it.
            foreach (BusinessEntity.BusinessFlow.Row<T> addRow in aed.AddList)
            {
                if (!needLoad.TryGetValue(addRow.SId.Tbl, out ids))
                {
                    ids = new HashSet<long>();
                    needLoad.Add(addRow.SId.Tbl, ids);
                }
                ids.Add(addRow.SId.EId);
            }

            // Edited rows need both their source row's incoming trackers and their own incoming
            // trackers.
            foreach (Tuple<BusinessEntity.BusinessFlow.Row<T>, BusinessEntity.BusinessFlow.Row<T>> editRow in aed.EditList)
            {
                if (!needLoad.TryGetValue(editRow.Item1.SId.Tbl, out ids))
                {
                    ids = new HashSet<long>();
                    needLoad.Add(editRow.Item1.SId.Tbl, ids);
                }
                ids.Add(editRow.Item1.SId.EId);

                if (!needLoad.TryGetValue(editRow.Item1.Id.Tbl, out ids))
                {
                    ids = new HashSet<long>();
                    needLoad.Add(editRow.Item1.Id.Tbl, ids);
                }
                ids.Add(editRow.Item1.Id.EId);
            }

            // For deleted rows only the row itself is loaded, because only trackers that target it
            // are removed.
            foreach (BusinessEntity.BusinessFlow.Row<T> deleteRow in aed.DeleteList)
            {
                if (!needLoad.TryGetValue(deleteRow.Id.Tbl, out ids))
                {
                    ids = new HashSet<long>();
                    needLoad.Add(deleteRow.Id.Tbl, ids);
                }

                ids.Add(deleteRow.Id.EId);
            }

            return needLoad;
        }

        /// <summary>
        /// Instances are saved before tracker rows. Derived classes can override this to change how
        /// both are persisted.
        /// </summary>
        protected virtual void SaveBusinessFlowTrackerRows(
            BusinessEntity.BusinessFlow.BusinessFlowInstanceCollection instances,
            BusinessEntity.BusinessFlow.BusinessFlowTrackerCollection trackRows)
        {
            this.DbService.SaveBusinessFlowInstances(
                this.Context, _freeFlowInstanceType, instances);

            this.DbService.SaveBusinessFlowTrackerRows(
                this.Context, _freeFlowTrackerType, trackRows);
        }
        #endregion

        #region 快照处理的相关逻辑
        /// <summary>
        /// The new snapshot keeps the DbList read with the old snapshot, so the saved sheets carry
        /// the database-side list that DbService read.
        /// </summary>
        private void SaveSnapshot(BusinessEntity.BusinessFlow.Sheets<T> sheets, BusinessEntity.BusinessFlow.Sheets<T> snapshot)
        {
            sheets.DbList = snapshot.DbList;
            this.DbService.Cxt = Context;
            this.DbService.SaveSnapshot(sheets, SystemTime);
        }

        private BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> Sync(BusinessEntity.BusinessFlow.Sheets<T> currentSheets,
            BusinessEntity.BusinessFlow.Sheets<T> snapshot)
        {
            // The diff is two-level: sheets are matched first, then rows inside each matched
            // sheet.
            var tv = SyncSheet(currentSheets, snapshot);

            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> result = new BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>>();
            // Every row of a sheet that is only in the current set counts as added; the delete
            // loop below does the same for sheets only in the snapshot.
            foreach (var sheet in tv.AddList)
            {
                result.AddList.AddRange(sheet.Rows);
            }

            foreach (var item in tv.EditList)
            {
                this.SyncRow(item.Item1.Rows, item.Item2.Rows, result);
            }

            foreach (var sheet in tv.DeleteList)
            {
                result.DeleteList.AddRange(sheet.Rows);
            }

            return result;
        }

        private BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Sheet<T>> SyncSheet(
            BusinessEntity.BusinessFlow.Sheets<T> currentSheets, BusinessEntity.BusinessFlow.Sheets<T> snapshot)
        {
            var result = new BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Sheet<T>>();

            // Pairs matched by Sheet.EqualsWithId go to EditList as (current, snapshot). The other
            // two callbacks collect the sheets that OrmUtils.Sync reports on each side as added or
            // deleted.
            OrmUtils.Sync(currentSheets, snapshot,
                (s, t) => BusinessEntity.BusinessFlow.Sheet<T>.EqualsWithId(s, t),
                (s, t) => result.EditList.Add(Tuple.Create(s, t)),
                s => s,
                (tList, t) => result.AddList.Add(t),
                (tList, t, index) => result.DeleteList.Add(t),
                false
                );

            return result;
        }

        private void SyncRow(BusinessEntity.BusinessFlow.Rows<T> currentRows, BusinessEntity.BusinessFlow.Rows<T> snapshotRows,
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> r)
        {
            Dictionary<string, BusinessEntity.BusinessFlow.Row<T>> dCurrentRows = new Dictionary<string, BusinessEntity.BusinessFlow.Row<T>>();
            Dictionary<string, BusinessEntity.BusinessFlow.Row<T>> dHisRows = new Dictionary<string, BusinessEntity.BusinessFlow.Row<T>>();
            string key;
            foreach (BusinessEntity.BusinessFlow.Row<T> w in currentRows)
            {
                // Rows are matched on source CId, own CId, flow id and line id. When two rows on
                // one side share all four, the later row replaces the earlier one and is the only
                // one diffed.
                key = string.Format("{0},{1},{2},{3}", w.SId.CId, w.Id.CId, w.FId, w.LId);
                dCurrentRows[key] = w;
            }
            foreach (BusinessEntity.BusinessFlow.Row<T> w in snapshotRows)
            {
                key = string.Format("{0},{1},{2},{3}", w.SId.CId, w.Id.CId, w.FId, w.LId);
                dHisRows[key] = w;
            }
            foreach (var item in dCurrentRows)
            {
                key = item.Key;
                var t = item.Value;
                BusinessEntity.BusinessFlow.Row<T> his = null;
                if (dHisRows.TryGetValue(key, out his))
                {
                    r.EditList.Add(new Tuple<BusinessEntity.BusinessFlow.Row<T>, BusinessEntity.BusinessFlow.Row<T>>(t, his));
                    // In Draft mode, the snapshot row's write-back rules are cloned onto the
                    // matching current row, with SRs shared by reference rather than cloned.
                    if (CurrWriteBackOpType == BusinessEntity.BusinessFlow.WriteBackOpType.Draft && his.WRules != null)
                    {
                        foreach (var x in his.WRules)
                        {
                            var rule = x.Clone();
                            rule.SRs = x.SRs;
                            t.WRules.Add(rule);
                        }
                    }

                    dHisRows.Remove(key);
                }
                else
                {
                    r.AddList.Add(t);
                }
            }
            // Snapshot rows left unmatched become deletes. For example, history key "S1,T2,F1,2"
            // with no current row of that key goes to DeleteList.
            foreach (var item in dHisRows)
            {
                var t = item.Value;
                r.DeleteList.Add(t);
            }
        }

        /// <summary>
        /// 比较当前与历史的源单携带量，得到新增、修改、删除的差异
        /// </summary>
        /// <param name="currentSAmounts"></param>
        /// <param name="historySAmounts"></param>
        private static BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.SAmount> SyncArticulationSourceAmount(BusinessEntity.BusinessFlow.SAmounts currentSAmounts, BusinessEntity.BusinessFlow.SAmounts historySAmounts)
        {
            // When both lists are empty, an empty result is returned, and
            // NeedModifyArticulationRow then leaves the trackers unchanged.
            BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.SAmount> aed = new BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.SAmount>();

            if (currentSAmounts.Count == 0
                && historySAmounts.Count == 0)
            {
                return aed;
            }

            // Shortcut for one amount on each side with the same fields: an edit is recorded only
            // if the value differs. When the fields differ, the general path below yields one add
            // and one delete.
            if (currentSAmounts.Count == 1
                && historySAmounts.Count == 1)
            {
                BusinessEntity.BusinessFlow.SAmount cSAmount = currentSAmounts[0];
                BusinessEntity.BusinessFlow.SAmount hSAmount = historySAmounts[0];
                if (cSAmount.TFld == hSAmount.TFld && cSAmount.SFld == hSAmount.SFld)
                {
                    if (cSAmount.Val != hSAmount.Val)
                    {
                        aed.EditList.Add(Tuple.Create(cSAmount, hSAmount));
                    }
                    return aed;
                }
            }

            // Amounts are keyed "SFld,TFld" with exact case. On the general path every matched
            // pair is listed as an edit, whether or not its value changed.
            Dictionary<string, BusinessEntity.BusinessFlow.SAmount> dictCSAmounts = new Dictionary<string, BusinessEntity.BusinessFlow.SAmount>();
            foreach (BusinessEntity.BusinessFlow.SAmount cSAmount in currentSAmounts)
            {
                string key = string.Format(@"{0},{1}",
                                            cSAmount.SFld,
                                            cSAmount.TFld);
                dictCSAmounts[key] = cSAmount;
            }

            Dictionary<string, BusinessEntity.BusinessFlow.SAmount> dictHSAmounts = new Dictionary<string, BusinessEntity.BusinessFlow.SAmount>();
            foreach (BusinessEntity.BusinessFlow.SAmount hSAmount in historySAmounts)
            {
                string key = string.Format(@"{0},{1}",
                                            hSAmount.SFld,
                                            hSAmount.TFld);
                dictHSAmounts[key] = hSAmount;
            }

            // A current amount with no history entry is added. Matched history entries are
            // removed, so the ones left over become deletes.
            foreach (var cSAmount in dictCSAmounts)
            {
                string key = cSAmount.Key;
                var tuple = cSAmount.Value;
                BusinessEntity.BusinessFlow.SAmount hTuple = null;
                if (dictHSAmounts.TryGetValue(key, out hTuple))
                {
                    aed.EditList.Add(Tuple.Create(tuple, hTuple));
                    dictHSAmounts.Remove(key);
                }
                else
                {
                    aed.AddList.Add(tuple);
                }
            }

            foreach (var item in dictHSAmounts)
            {
                var t = item.Value;
                aed.DeleteList.Add(t);
            }

            return aed;
        }

        #endregion

        private void ValidateArgs(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            if (sheets == null)
            {
                throw new ArgumentNullException("sheets");
            }
        }

        /// <summary>
        /// 加载行上引用的业务流程定义
        /// </summary>
        /// <param name="sheets"></param>
        protected void LoadRefrenceFlows(BusinessEntity.BusinessFlow.Sheets<T> sheets)
        {
            // Uses dictionary keys to collect each distinct FId once; the value is never read.
            Dictionary<string, FlowElement> newTime = new Dictionary<string, FlowElement>();
            foreach (BusinessEntity.BusinessFlow.Sheet<T> sheet in sheets)
            {
                foreach (BusinessEntity.BusinessFlow.Row<T> row in sheet.Rows)
                {
                    string fid = row.FId ?? string.Empty;
                    // Flow ids are collected as keys to remove duplicates. A null FId is stored
                    // as empty and skipped below.
                    newTime[fid] = null;
                }
            }
            MetaDataService metaDataService = new MetaDataService();

            foreach (KeyValuePair<string, FlowElement> item in newTime)
            {
                if (!string.IsNullOrWhiteSpace(item.Key))
                {
                    // The call uses the constant model type 760 and passes true as its last
                    // argument. A null or non-flow-version result is skipped.
                    BusinessFlowVersionMetadata bmd = metaDataService.LoadByModelTypeId(this.Context, item.Key, 760, true) as BusinessFlowVersionMetadata;
                    if (bmd != null)
                    {
                        // Stores the loaded flow under the metadata Id, which may differ from the
                        // FId used to request it.
                        _dctFlows[bmd.Id] = bmd.Flow;
                    }
                }
            }
        }

        /// <summary>
        /// True only when the add, delete and edit lists are all empty.
        /// </summary>
        private bool NoArticulationRows(BusinessEntity.BusinessFlow.AED<BusinessEntity.BusinessFlow.Row<T>> aed)
        {
            int articulationRows = 0;

            articulationRows += aed.AddList.Count;
            articulationRows += aed.DeleteList.Count;
            articulationRows += aed.EditList.Count;

            return articulationRows == 0;
        }

        #region 单据状态校验

        /// <summary>
        /// 校验快照中参与审核反写的单据，其状态在此期间是否被改变；已改变时提示重新加载单据
        /// </summary>
        private void ValidateStatus(
            BusinessEntity.BusinessFlow.Sheets<T> currSheets,
            BusinessEntity.BusinessFlow.Sheets<T> hisSheets)
        {
            // Only KDException escapes this method. Any other exception, such as a missing option
            // dictionary or null DataObjects, is logged and the operation goes on.
            try
            {
                if (currSheets.Count == 0
                    || hisSheets.Count == 0)
                {
                    return;
                }

                //1.找出存在审核反写规则的单据
                HashSet<long> ids = new HashSet<long>();
                // Only snapshot rows are checked. A bill qualifies when any one of its rows has a
                // write-back rule whose HOp equals "Audit", ignoring case.
                foreach (BusinessEntity.BusinessFlow.Sheet<T> sheet in hisSheets)
                {
                    foreach (BusinessEntity.BusinessFlow.Row<T> row in sheet.Rows)
                    {
                        if (row.WRules.Any(x => StringUtils.EqualsIgnoreCase(ObjectUtils.Object2String(x.HOp), "Audit")))
                        {
                            // The bill id is the third comma-separated part of the sheet Id, and
                            // becomes 0 when it is not numeric.
                            long id = ObjectUtils.Object2Int64(sheet.Id.Split(',')[2],0);
                            ids.Add(id);
                            break;
                        }
                    }
                }

                if (ids.Count == 0)
                {
                    return;
                }

                //2.控制参数
                if (!Option.ContainsVariable("BW_ConvertStatusKey"))
                {
                    return;
                }

                string convertStatusKey = Option.GetVariableValue<string>("BW_ConvertStatusKey");
                Field field = this.TargetBusinessInfo.GetField(convertStatusKey);
                if (field == null)
                {
                    return;
                }

                if (!Option.ContainsVariable("BW_DicIdAndStatus"))
                {
                    return;
                }

                Dictionary<long, string> DicIdAndStatus = Option.GetVariableValue<Dictionary<long, string>>("BW_DicIdAndStatus");
                Dictionary<long, string> dicRes = new Dictionary<long, string>();
                foreach (var id in ids)
                {
                    // Keeps only bills whose recorded pre-operation status is known and differs
                    // from "C".
                    if (DicIdAndStatus.ContainsKey(id) && DicIdAndStatus[id] != "C")
                    {
                        dicRes[id] = DicIdAndStatus[id];
                    }
                }

                if (dicRes.Count == 0)
                {
                    return;
                }

                //3.验证
                var idList = dicRes.Keys.ToList();
                string pkFieldName = this.TargetBusinessInfo.GetForm().PkFieldName;
                var propertyList = new List<string> { pkFieldName, convertStatusKey };

                // Rereads only the primary key and status field of the remaining bills from the
                // database.
                var dataObjs = OrmUtil.GetDynObjs(this.Context, TargetBusinessInfo.GetForm().Id, pkFieldName, idList, propertyList);


                dicRes.Clear();
                // 数据库中的状态与操作前不一致的情况
                foreach (var dataObj in dataObjs)
                {
                    long id = ObjectUtils.Object2Int64(dataObj[pkFieldName], 0);
                    string status = ObjectUtils.Object2String(dataObj[convertStatusKey]);
                    // Example: bill 1001 recorded as "B" is reported when the database now returns
                    // any other status, and passes when it still returns "B".
                    if (DicIdAndStatus.ContainsKey(id) && DicIdAndStatus[id] != status)
                    {
                        dicRes[id] = DicIdAndStatus[id];
                    }
                }

                if (dicRes.Count == 0)
                {
                    return;
                }

                // 获取单据编号
                var billNoField = this.TargetBusinessInfo.GetBillNoField();
                // Bill numbers are listed only when the bill-number field sits on the header
                // entity. Otherwise the message refers to the bill generically.
                HashSet<string> billNos = new HashSet<string>();
                // 只有单据头存储了单据编号时，才取单据编号
                if (billNoField != null && billNoField.Entity is HeadEntity)
                {
                    foreach (var item in dicRes)
                    {
                        // DataObjects is searched by its "Id" property, converted to Int64 with 0
                        // as the default.
                        var dynObj = DataObjects.FirstOrDefault(x => ObjectUtils.Object2Int64(x["Id"],0) == item.Key);
                        if (dynObj != null)
                        {
                            billNos.Add(ObjectUtils.Object2String(billNoField.GetFieldValue(dynObj)));
                        }
                    }
                }

                string msgDocument = ResManager.LoadKDString("当前正在保存的单据，数据已经审核，", "002002030033104", SubSystemType.BOS);
                if (billNos.Count > 0)
                {
                    msgDocument = string.Format(ResManager.LoadKDString("编号为{0}的单据，数据已经审核，", "002002030033102", SubSystemType.BOS), string.Join(",", billNos.ToArray()));
                }

                msgDocument += string.Format(ResManager.LoadKDString("并且产生了反写记录，请重新打开单据加载最新数据，避免出现数据覆盖。", "002002030033103", SubSystemType.BOS), string.Join(",", dicRes.Values.ToArray()));
                // Throwing stops the operation before any tracker row or snapshot is written,
                // because every caller of ValidateStatus calls it before saving.
                throw new KDException("", msgDocument);


            }
            catch (KDException)
            {
                // Rethrown so that the status message above reaches the caller instead of being
                // logged by the general handler.
                throw;
            }
            catch (Exception ex)
            {
                //目前下推和审核校验使用，一旦抛出异常，下推或者审核将出现问题。
                Logger.Error("BF_ValidateStatus", ex.Message, ex);
            }
        }
        #endregion
    }
}
