/*
 * Tracks how quantities of business documents move between business states, using tracker rows
 * that each hold an identifier per state and an amount. Save records the target state, reads the
 * stored snapshot of the given sheets through DbService, and diffs it against the current sheets
 * into add and delete lists of articulation rows. ApplyPrivate loads the tracker rows those lists
 * touch, splits amounts between rows for adds, then unwinds deletes and merges equal rows. The
 * rows are saved and handed to the overridable write-back hook with CurrWriteBackOpType set, and
 * the snapshot is saved last. TargetState and the migration-info caches are instance fields, so a
 * call depends on what earlier calls on the same instance left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using DynamicObject = Kingdee.BOS.Orm.DataEntity.DynamicObject;
using System.Text;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// T is the identifier type of articulation rows; its values are gathered into hash sets when
    /// building the row query, so T's equality decides which ids count as the same.
    /// </summary>
    public class StateTracker<T> where T : IDbIdentifier<T>
    {
        /// <summary>
        /// Passed to DbService when tracker rows are saved; the constructor does not set it, so it
        /// holds whatever the caller assigned.
        /// </summary>
        public Kingdee.BOS.Context Context { get; set; }
        /// <summary>
        /// Assigned at the start of Save, GetAED, Delete, Audit and UnAudit, and read by every
        /// apply and unapply step as the state that rows move into; SaveAED uses whatever an
        /// earlier call left here.
        /// </summary>
        public BusinessStateElement TargetState { get; private set; }
        /// <summary>
        /// 业务类型的配置信息，根据业务类型获取关联信息
        /// </summary>
        public StateTrackerElement Schema { get; private set; }
        /// <summary>
        /// 用于回写的目标实体的元信息
        /// </summary>
        public BusinessInfo TargetBusinessInfo { get; set; }

        internal IStateTrackerPlugInProxy EventsProxy { get; set; }

        /// <summary>
        /// Reads snapshots and tracker rows and saves both; set once in the constructor.
        /// </summary>
        public IStateTrackerDbService<T> DbService { get; private set; }
        /// <summary>
        /// 当前的回写类型
        /// </summary>
        public WriteBackOpType CurrWriteBackOpType { get; private set; }
        /// <summary>
        /// schema is checked before dbService, so if both are null the exception names schema.
        /// </summary>
        public StateTracker(IStateTrackerDbService<T> dbService, StateTrackerElement schema)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }
            if (dbService == null)
            {
                throw new ArgumentNullException("dbService");
            }
            Schema = schema;
            DbService = dbService;
        }
        /// <summary>
        /// 以单据为单位保存！
        /// 所有的保存操作，都视为新的操作。
        /// </summary>
        public void Save(BusinessStateElement state, ArticulationSheetCollection<T> sheets)
        {
            // TargetState is assigned before the arguments are checked, so even a call that throws
            // on null sheets overwrites it.
            TargetState = state;
            ValidateArgs(state, sheets);
            // An empty collection returns before any database access, so neither rows nor snapshot
            // are written.
            if (sheets.Count == 0)
            {
                return;
            }
            // The snapshot is the sheets as last saved; comparing against it turns the save into a
            // difference, so rows matching it with equal amounts contribute nothing.
            var snapshot = DbService.ReadSnapshot(sheets);
            var aed = Sync(sheets, snapshot);
            var stateTrackerRows = ApplyPrivate(aed);
            // Set before WriteDataToDB so that DoWriteBack, which runs inside it, sees the
            // operation type.
            CurrWriteBackOpType = WriteBackOpType.Save;
            WriteDataToDB(stateTrackerRows, sheets, snapshot);
        }
        /// <summary>
        /// 仅仅获取变化的aed数据
        /// </summary>
        public AED<ArticulationRow<T>> GetAED(BusinessStateElement state, ArticulationSheetCollection<T> sheets)
        {
            TargetState = state;
            ValidateArgs(state, sheets);
            if (sheets.Count == 0)
            {
                // Returns null rather than an empty AED when there are no sheets.
                return null;
            }
            var snapshot = DbService.ReadSnapshot(sheets);
            var aed = Sync(sheets, snapshot);
            // The snapshot is saved already here; applying the returned changes is left to
            // SaveAED, which does not touch the snapshot.
            SaveSnapshot(sheets, snapshot);
            return aed;
        }

        /// <summary>
        /// 保存创造的得到aed数据
        /// </summary>
        public void SaveAED(AED<ArticulationRow<T>> aed)
        {
            // This method does not set TargetState, so it applies the changes against the state
            // set by an earlier call such as GetAED on this instance.
            var stateTrackerRows = ApplyPrivate(aed);
            CurrWriteBackOpType = WriteBackOpType.Save;
            SaveStateTrackerRows(stateTrackerRows);
            DoWriteBack(TargetState, stateTrackerRows);
        }

        public void Delete(BusinessStateElement state, string[] ids)
        {
            TargetState = state;
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }
            // The stored snapshot drives the deletion: every row of every sheet found for the ids
            // goes into DeleteList and is unwound against the tracker rows.
            var snapshot = DbService.ReadSnapshot(ids);
            AED<ArticulationRow<T>> aed = new AED<ArticulationRow<T>>();
            foreach (var item in snapshot)
            {
                aed.DeleteList.AddRange(item.Rows);
            }
            var stateTrackerRows = ApplyPrivate(aed);
            // An empty collection is saved with the read snapshot as its DbList, so the snapshot
            // write gets no current sheets for these ids.
            var sheets = new ArticulationSheetCollection<T>();
            CurrWriteBackOpType = WriteBackOpType.Delete;
            WriteDataToDB(stateTrackerRows, sheets, snapshot);
        }

        public void Audit(BusinessStateElement state, ArticulationSheetCollection<T> sheets)
        {
            TargetState = state;
            // No snapshot or tracker rows are read for an empty collection.
            if (sheets.Count == 0)
            {
                return;
            }
            var snapshot = DbService.ReadSnapshot(sheets);
            var aed = Sync(sheets, snapshot);
            // The tracker rows touched by the difference are only loaded, not changed, and are
            // handed to the write-back hook.
            var leftRows = ReadStateTrackerRows(aed);
            // The audit flag is updated on the stored snapshot sheets, not on the sheets passed
            // in.
            DoUpdateIsAudit(state, snapshot, true);
            CurrWriteBackOpType = WriteBackOpType.Audit;
            DoWriteBack(state, leftRows);
        }

        public void UnAudit(BusinessStateElement state, ArticulationSheetCollection<T> sheets)
        {
            // Mirrors Audit, with the flag false and UnAudit as the operation type.
            TargetState = state;
            if (sheets.Count == 0)
            {
                return;
            }
            var snapshot = DbService.ReadSnapshot(sheets);
            var aed = Sync(sheets, snapshot);
            var leftRows = ReadStateTrackerRows(aed);
            DoUpdateIsAudit(state, snapshot, false);
            CurrWriteBackOpType = WriteBackOpType.UnAudit;
            DoWriteBack(state, leftRows);
        }

        /// <summary>
        /// Empty in this class; it is virtual so the audit flag update can be overridden.
        /// </summary>
        internal virtual void DoUpdateIsAudit(BusinessStateElement state, ArticulationSheetCollection<T> sheets, bool isAudit)
        {
        }

        /// <summary>
        /// Empty in this class; callers set CurrWriteBackOpType before calling it, and Save passes
        /// rows already saved.
        /// </summary>
        internal virtual void DoWriteBack(BusinessStateElement state, StateTrackerRowCollection rows)
        {
        }

        private StateTrackerRowCollection ApplyPrivate(AED<ArticulationRow<T>> aed)
        {
            // All tracker rows touched by any add or delete are loaded in one query, and every
            // later step mutates this single in-memory collection.
            var rows = ReadStateTrackerRows(aed);
            // 先处理新增的
            foreach (var item in aed.AddList)
            {
                // A row without source states is new quantity entering TargetState; a row with
                // states takes quantity from rows recorded under its source states.
                if (item.States.Count == 0)
                {
                    // 没有钩稽
                    ApplyNotArticulation(item, rows);
                }
                else
                {
                    // 有钩稽
                    ApplyWithArticulation(item, rows);
                }
            }
            // Deletes run after all adds, so they see the rows the adds created in this same call.
            foreach (var deleteItem in aed.DeleteList)
            {
                if (deleteItem.States.Count == 0)
                {
                    UnApplyNotArticulation(deleteItem, rows);
                }
                else
                {
                    UnApplyWithArticulation(deleteItem, rows);
                }
            }
            // Splitting leaves rows with equal identifiers and rows reduced to zero; merging sums
            // the equal ones before anything is saved.
            ZipStateTrackerRows(rows);
            return rows;
        }
        /// <summary>
        /// Rows are saved before the write-back hook runs, and the snapshot is saved last.
        /// </summary>
        private void WriteDataToDB(StateTrackerRowCollection rows, ArticulationSheetCollection<T> sheets, ArticulationSheetCollection<T> snapshot)
        {
            SaveStateTrackerRows(rows);
            DoWriteBack(TargetState, rows);
            SaveSnapshot(sheets, snapshot);
        }


        /// <summary>
        /// The new row holds only the target identifier and the full amount; it is not matched
        /// here, but ZipStateTrackerRows later folds it into an equal row if one exists.
        /// </summary>
        private void ApplyNotArticulation(ArticulationRow<T> item, StateTrackerRowCollection rows)
        {
            StateTrackerRow stateTrackerRow = new StateTrackerRow(Schema.CreateStateTrackerRow());
            stateTrackerRow[TargetState] = item.Id.Create(Schema.DbIdentifierType);
            stateTrackerRow.Amount = item.Amount;
            rows.Add(stateTrackerRow);
        }
        private void ApplyWithArticulation(ArticulationRow<T> articulationRow, StateTrackerRowCollection rows)
        {
            // A reverse link must be fully covered by existing rows or it throws, while a forward
            // link records any excess through ApplyOver.
            var migrationInfo = GetMigrationInfo(articulationRow, TargetState);
            if (migrationInfo.Link.IsReverse)
            {
                ApplyWithArticulationReverse(articulationRow, rows, migrationInfo);
            }
            else
            {
                ApplyWithArticulationForward(articulationRow, rows, migrationInfo);
            }
        }
        private void ApplyWithArticulationForward(ArticulationRow<T> articulationRow, StateTrackerRowCollection rows, MigrationInfo migrationInfo)
        {
            // ToArray fixes the candidates before rows.Add runs in the loop, so rows added here
            // are never candidates and the enumeration stays valid; candidates are taken in
            // collection order.
            var arr = rows.Where(p => CanUse(articulationRow, p, migrationInfo)).ToArray();
            var amount = articulationRow.Amount;
            // Holds the last candidate examined, even one whose amount was already zero, as the
            // template for any excess.
            StateTrackerRow lastUseRow = null;
            foreach (var item in arr)
            {
                lastUseRow = item;
                // Example: amount 10 against candidates of 6 and 8: the first gives 6 (left at 0,
                // new row 6), the second gives 4 (left at 4, new row 4), and the loop stops.
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    item.Amount -= leftAmount;
                    // The clone keeps the source identifiers and gets the target identifier, so
                    // the taken part is recorded as having reached TargetState while the remainder
                    // stays on the original row.
                    StateTrackerRow newRow = item.CloneWithoutIdAmount();
                    newRow[TargetState] = articulationRow.Id.Create(Schema.DbIdentifierType);
                    newRow.Amount = leftAmount;
                    rows.Add(newRow);
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            // Quantity beyond what the candidates hold is not rejected on a forward link but
            // recorded as an excess row.
            if (amount > 0)
            {
                ApplyOver(rows, articulationRow, migrationInfo, amount, lastUseRow);
            }
        }

        private void ApplyWithArticulationReverse(ArticulationRow<T> articulationRow, StateTrackerRowCollection rows, MigrationInfo migrationInfo)
        {
            var arr = rows.Where(p => CanUse(articulationRow, p, migrationInfo)).ToArray();
            var amount = articulationRow.Amount;
            foreach (var item in arr)
            {
                // Example: reversing 3 from a row of 5 leaves it at 2, adds a flagged row of 3
                // that carries source and target, and adds a row of 3 without the source
                // identifier.
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    item.Amount -= leftAmount;
                    StateTrackerRow negativeRow = item.CloneWithoutIdAmount();
                    // MarkIsInvalid is applied to the whole clone, then IsInvalid is reset to 0 on
                    // the new target identifier and on the source-state identifier only.
                    negativeRow.MarkIsInvalid();
                    var id = articulationRow.Id.Create(Schema.DbIdentifierType);
                    id.IsInvalid = 0;
                    negativeRow[TargetState] = id;
                    negativeRow[migrationInfo.Link.SourceState].IsInvalid = 0;
                    negativeRow.Amount = leftAmount;
                    rows.Add(negativeRow);
                    // The second clone drops the source identifier and carries the same amount; if
                    // CanDeleteRow holds for it, its amount is zeroed so the merge step discards
                    // it.
                    StateTrackerRow positiveRow = item.CloneWithoutIdAmount();
                    positiveRow[migrationInfo.Link.SourceState] = null;
                    positiveRow.Amount = leftAmount;
                    if (positiveRow.CanDeleteRow())
                    {
                        positiveRow.Amount = 0;
                    }
                    rows.Add(positiveRow);
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            // Unlike the forward path, any uncovered remainder throws, and since nothing has been
            // written yet, the whole call saves nothing.
            if (amount > 0)
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("钩稽的数量超额。", "002002030002254", SubSystemType.BOS, new object[0]));
            }
        }

        private void ApplyOver(StateTrackerRowCollection rows, ArticulationRow<T> articulationRow, MigrationInfo migrationInfo, decimal amount, StateTrackerRow lastUseRow)
        {
            if (lastUseRow == null)
            {
                // Without a used candidate, the first row matching the source identifiers serves
                // as template; if there is none, a blank row is built from the articulation's own
                // states.
                lastUseRow = rows.Where(p => CanOver(articulationRow, p, migrationInfo)).FirstOrDefault();
            }
            StateTrackerRow row;
            if (lastUseRow != null)
            {
                row = lastUseRow.CloneWithoutIdAmount();
            }
            else
            {
                row = CreateBlankNewRow(articulationRow, migrationInfo);
            }
            // The excess row goes through MarkIsInvalid with only the target identifier reset to
            // 0, so its source identifier stays flagged.
            row.MarkIsInvalid();
            var id = articulationRow.Id.Create(Schema.DbIdentifierType);
            id.IsInvalid = 0;
            row[TargetState] = id;
            // The template may carry identifiers of states after the link target; clearing them
            // keeps the excess from appearing further downstream.
            row.ClearStateValue(migrationInfo.GetTargetAllNextStates());
            row.Amount = amount;
            rows.Add(row);
        }

        /// <summary>
        /// Unlike ApplyNotArticulation, this starts from a bare DynamicObject of the tracker type,
        /// and its identifiers come only from the articulation's states.
        /// </summary>
        private StateTrackerRow CreateBlankNewRow(ArticulationRow<T> articulationRow, MigrationInfo migrationInfo)
        {
            var dynamicObject = new DynamicObject(Schema.StateTrackerDynamicObjectType);
            var row = new StateTrackerRow(dynamicObject);
            foreach (var item in articulationRow.States)
            {
                var state = Schema.States[item.State];
                row[state] = item.Id.Create(Schema.DbIdentifierType);
            }
            return row;
        }
        private void UnApplyWithArticulation(ArticulationRow<T> deleteItem, StateTrackerRowCollection rows)
        {
            // Deletes use the same migration lookup and the same link direction as adds.
            var migrationInfo = GetMigrationInfo(deleteItem, TargetState);
            if (migrationInfo.Link.IsReverse)
            {
                UnApplyWithArticulationReverse(deleteItem, rows, migrationInfo);
            }
            else
            {
                UnApplyWithArticulationForward(deleteItem, rows, migrationInfo);
            }
        }
        private void UnApplyWithArticulationForward(ArticulationRow<T> deleteItem, StateTrackerRowCollection rows, MigrationInfo migrationInfo)
        {
            var sourceState = migrationInfo.Link.SourceState;
            // Candidates must carry this row's id in TargetState, match its source identifiers and
            // have nothing in later states; rows with a higher IsInvalid on the source identifier
            // come first, and OrderByDescending keeps collection order among equals.
            var arr = rows.Where(p => CanUseForUnApply(deleteItem, p, migrationInfo))
                .OrderByDescending(p => p[sourceState].IsInvalid).ToArray();
            var amount = deleteItem.Amount;
            foreach (var item in arr)
            {
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    item.Amount -= leftAmount;
                    StateTrackerRow row = item.CloneWithoutIdAmount();
                    // Clearing the target identifier leaves the taken amount on a row that no
                    // longer names the target, beside the reduced original.
                    row[TargetState] = null;
                    row.Amount = leftAmount;
                    if (row.CanDeleteRow())
                    {
                        row.Amount = 0;
                    }
                    rows.Add(row);
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            // A remainder means not enough amount under this id is free of later states, so the
            // delete is refused.
            if (amount > 0)
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("数据已经被下级勾稽。", "002002030002260", SubSystemType.BOS, new object[0]));
            }
        }

        private void UnApplyWithArticulationReverse(ArticulationRow<T> deleteItem, StateTrackerRowCollection rows, MigrationInfo migrationInfo)
        {
            var sourceState = migrationInfo.Link.SourceState;
            var arr = rows.Where(p => CanUseForUnApply(deleteItem, p, migrationInfo))
                .OrderByDescending(p => p[sourceState].IsInvalid).ToArray();
            var amount = deleteItem.Amount;
            foreach (var item in arr)
            {
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    item.Amount -= leftAmount;
                    // Each taken part is matched against rows split off without a source
                    // identifier; ReverseCC puts the source identifier back on that quantity.
                    UnApplyWithArticulationReverseCC(item, leftAmount, rows, migrationInfo);
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            if (amount > 0)
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("已经被下级勾稽", "002002030002263", SubSystemType.BOS, new object[0]));
            }
        }

        private void UnApplyWithArticulationReverseCC(StateTrackerRow canUseRow, decimal currentAmount, StateTrackerRowCollection rows, MigrationInfo migrationInfo)
        {
            var sourceState = migrationInfo.Link.SourceState;
            // Identifiers of the states before the source, read from the reversed row, locate the
            // rows that the reversal left without a source.
            var sourceInfo = GetSourceInfo(canUseRow, sourceState);
            // Only rows with both source and target empty qualify; the rest have been linked again
            // by other documents.
            var arr = rows.Where(p => CanUseForUnApplyReverse(sourceInfo, p, migrationInfo)).ToArray();
            var amount = currentAmount;
            foreach (var item in arr)
            {
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    item.Amount -= leftAmount;
                    StateTrackerRow row = item.CloneWithoutIdAmount();
                    // The clone gets the reversed row's source identifier back, so this amount
                    // again counts under the source state.
                    row[sourceState] = canUseRow[sourceState];
                    row.Amount = leftAmount;
                    rows.Add(row);
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            // The remainder could not be restored because the freed quantity was linked elsewhere,
            // so the delete is refused.
            if (amount > 0)
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("无法减少红字冲销（或退货）的数量，因为原冲销（或退货）部分已经被其他单据占用。", "002002030002266", SubSystemType.BOS, new object[0]));
            }
        }
        private void UnApplyNotArticulation(ArticulationRow<T> deleteItem, StateTrackerRowCollection rows)
        {
            // This info has no Link or SourceStates, so CanUseForUnApply checks only the target id
            // and the later states.
            var migrationInfo = GetWithoutArticulationInfo(TargetState);
            var arr = rows.Where(p => CanUseForUnApply(deleteItem, p, migrationInfo)).ToArray();
            var amount = deleteItem.Amount;
            foreach (var item in arr)
            {
                var leftAmount = Math.Min(amount, item.Amount);
                if (leftAmount > 0)
                {
                    // Amounts are only reduced and no row is added; a row brought to zero is
                    // dropped by the merge step.
                    item.Amount -= leftAmount;
                    amount -= leftAmount;
                }
                if (amount == 0)
                {
                    break;
                }
            }
            if (amount > 0)
            {
                throw new KDBusinessException("#####", ResManager.LoadKDString("已经被下级勾稽。", "002002030002269", SubSystemType.BOS, new object[0]));
            }
        }

        private void ZipStateTrackerRows(StateTrackerRowCollection rows)
        {
            // Duplicates are decided by StateTrackerRowEqualityComparer, not by reference.
            var dict = new Dictionary<StateTrackerRow, StateTrackerRow>(new StateTrackerRowEqualityComparer());
            foreach (StateTrackerRow item in rows)
            {
                StateTrackerRow stateTrackerRow = item;
                if (dict.TryGetValue(stateTrackerRow, out var existingRow))
                {
                    StateTrackerRow keepRow;
                    StateTrackerRow mergeRow;
                    bool toRemove;
                    // The row loaded from the database is kept and absorbs the other's amount;
                    // between two new rows the later one is kept. Example: a stored row cut to 2
                    // plus an equal new row of 3 leaves the stored row at 5.
                    if (existingRow.DataEntity.DataEntityState.FromDatabase)
                    {
                        keepRow = existingRow;
                        mergeRow = stateTrackerRow;
                        toRemove = false;
                    }
                    else
                    {
                        keepRow = stateTrackerRow;
                        mergeRow = existingRow;
                        toRemove = true;
                    }
                    keepRow.Amount += mergeRow.Amount;
                    if (toRemove)
                    {
                        // Removing and re-adding puts the kept row into the dictionary; the keys
                        // compare equal, so the count does not change.
                        dict.Remove(existingRow);
                        dict.Add(stateTrackerRow, stateTrackerRow);
                    }
                }
                else
                {
                    dict.Add(stateTrackerRow, stateTrackerRow);
                }
            }
            // Rows whose net amount is zero are left out of the result; a stored one is then
            // deleted on save, as its id is in the snapshot but not among the rows.
            rows.Clear();
            foreach (var value in dict.Values)
            {
                if (value.Amount != 0)
                {
                    rows.Add(value);
                }
            }
        }
        /// <summary>
        /// 选取会影响到aed的本状态的钩稽过的本状态数据. 
        /// </summary>
        private StateTrackerRowCollection ReadStateTrackerRows(AED<ArticulationRow<T>> aed)
        {
            var stateAndIds = new Dictionary<BusinessStateElement, HashSet<T>>();

            Action<BusinessStateElement, T> addIdToDict = (s, i) =>
            {
                if (!stateAndIds.TryGetValue(s, out var set))
                {
                    set = new HashSet<T>();
                    stateAndIds.Add(s, set);
                }
                set.Add(i);
            };

            Action<IEnumerable<ArticulationRow<T>>> addRowsToDict = rows =>
            {
                foreach (var row in rows)
                {
                    foreach (var item in row.States)
                    {
                        addIdToDict(Schema.States[item.State], item.Id);
                    }
                    addIdToDict(TargetState, row.Id);
                }
            };
            // Adds without states contribute only their target id; every other add, edit and
            // delete adds each source-state id as well as its target id.
            foreach (var item in aed.AddList)
            {
                if (item.States.Count == 0)
                {
                    addIdToDict(TargetState, item.Id);
                }
            }
            addRowsToDict(aed.AddList.Where(p => p.States.Count > 0));
            // Only the first item of each EditList entry is used.
            var editList = aed.EditList.Select(p => p.Item1);
            addRowsToDict(editList);
            addRowsToDict(aed.DeleteList);
            if (stateAndIds.Count > 0)
            {
                var cidDict = new Dictionary<string, HashSet<T>>(stateAndIds.Count);
                // Example: ids for states keyed A and B give A_CID IN(@A) OR B_CID IN(@B), with @A
                // and @B bound to the two id sets.
                var dbCondition = new StringBuilder();
                foreach (var item in stateAndIds)
                {
                    if (item.Value.Count > 0)
                    {
                        if (dbCondition.Length > 0)
                        {
                            dbCondition.Append(" OR ");
                        }
                        dbCondition.Append(item.Key.Key + "_CID");
                        dbCondition.Append(" IN(@");
                        dbCondition.Append(item.Key.Key);
                        dbCondition.Append(")");
                        cidDict.Add("@" + item.Key.Key, item.Value);
                    }
                }
                if (cidDict.Count > 0)
                {
                    // The OR condition loads rows matching any of the ids in any state; the
                    // candidate filters narrow them later.
                    var rows = DbService.ReadStateTrackerRows(dbCondition.ToString(), cidDict);
                    return rows;
                }
            }
            // With no ids, no query runs and an empty collection is returned, which ApplyPrivate
            // fills only with new rows.
            return new StateTrackerRowCollection();
        }


        /// <summary>
        /// Virtual so saving can be replaced; passes the Context property as set by the caller.
        /// </summary>
        protected virtual void SaveStateTrackerRows(StateTrackerRowCollection rows)
        {
            DbService.SaveStateTrackerRows(this.Context, rows);
        }

        private void SaveSnapshot(ArticulationSheetCollection<T> sheets, ArticulationSheetCollection<T> snapshot)
        {
            // The current sheets take the snapshot's DbList, so the save receives both the new
            // sheets and what was stored.
            sheets.DbList = snapshot.DbList;
            this.DbService.SaveSnapshot(sheets);
        }

        private AED<ArticulationRow<T>> Sync(ArticulationSheetCollection<T> currentSheets, ArticulationSheetCollection<T> snapshot)
        {
            // Sheets new in the current set add all their rows, sheets gone from it delete all
            // their rows, and matched sheets are compared row by row.
            var sheetAed = SyncSheet(currentSheets, snapshot);
            var aed = new AED<ArticulationRow<T>>();
            foreach (var item in sheetAed.AddList)
            {
                aed.AddList.AddRange(item.Rows);
            }
            foreach (var item in sheetAed.EditList)
            {
                SyncRow(item.Item1.Rows, item.Item2.Rows, aed);
            }
            foreach (var item in sheetAed.DeleteList)
            {
                aed.DeleteList.AddRange(item.Rows);
            }
            return aed;
        }
        private AED<ArticulationSheet<T>> SyncSheet(ArticulationSheetCollection<T> currentSheets, ArticulationSheetCollection<T> snapshot)
        {
            var result = new AED<ArticulationSheet<T>>();
            // Sheets are matched by EqualsWithId, and rows later by EqualsWithoutAmount, so a
            // changed amount on the same row becomes a difference rather than a full delete and
            // add.
            OrmUtils.Sync(currentSheets, snapshot, (s, t) => ArticulationSheet<T>.EqualsWithId(s, t), (s, t) => result.EditList.Add(Tuple.Create(s, t)), s => s, (tList, t) => result.AddList.Add(t), (tList, t, index) => result.DeleteList.Add(t), false);
            return result;
        }
        private void SyncRow(ArticulationRowCollection<T> currentRows, ArticulationRowCollection<T> snapshotRows, AED<ArticulationRow<T>> r)
        {
            OrmUtils.Sync(currentRows, snapshotRows, (s, t) => ArticulationRow<T>.EqualsWithoutAmount(s, t), (s, t) => AddToEditList(r, s, t), s => s, (tList, t) => r.AddList.Add(t), (tList, t, index) => r.DeleteList.Add(t), false);
        }
        /// <summary>
        /// Example: s at 15 against t at 10 adds a clone of s with 5 to AddList; s at 7 against t
        /// at 10 adds a clone with 3 to DeleteList; equal amounts add nothing.
        /// </summary>
        private static void AddToEditList(AED<ArticulationRow<T>> r, ArticulationRow<T> s, ArticulationRow<T> t)
        {
            if (s.Amount != t.Amount)
            {
                decimal midAmount;
                var row = s.Clone();
                if (s.Amount > t.Amount)
                {
                    midAmount = s.Amount - t.Amount;
                    row.Amount = midAmount;
                    r.AddList.Add(row);
                }
                else
                {
                    midAmount = t.Amount - s.Amount;
                    row.Amount = midAmount;
                    r.DeleteList.Add(row);
                }
            }
        }
        private void ValidateArgs(BusinessStateElement state, ArticulationSheetCollection<T> sheets)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            if (sheets == null)
            {
                throw new ArgumentNullException("sheets");
            }
        }

        /// <summary>
        /// Single-entry cache for GetMigrationInfo; only the last combination is kept, so
        /// alternating combinations are recomputed each time.
        /// </summary>
        private MigrationInfo _lastMigrationInfo;
        private ArticulationRow<T> _lastArRow;
        private BusinessStateElement _lastTargetState;
        /// <summary>
        /// 获取迁移信息。同一批数据的arRow.States里的就是迁移的来源状态state指标。
        /// 因此，缓存和比对是使用“targetState”和“arRow.States”的类型。
        /// </summary>
        private MigrationInfo GetMigrationInfo(ArticulationRow<T> arRow, BusinessStateElement targetState)
        {
            BusinessStateElement end;
            // The state the articulation comes from: its only state, or for several states the one
            // Schema.FindEndState picks.
            if (arRow.States.Count == 1)
            {
                end = Schema.States[arRow.States[0].State];
            }
            else
            {
                end = Schema.FindEndState(arRow.States.Select(p => p.State));
            }
            if (_lastMigrationInfo != null && _lastArRow != null && _lastTargetState != null)
            {
                // The cache is reused only for the same target key, the same state sequence in the
                // same order, and an end state among the cached source states.
                if (object.ReferenceEquals(_lastTargetState, targetState) || _lastTargetState.Key == targetState.Key)
                {
                    if (arRow.States.Count == _lastArRow.States.Count && _lastMigrationInfo.SourceStates.Contains(end))
                    {
                        bool sameStates = true;
                        for (int i = 0; i < arRow.States.Count; i++)
                        {
                            if (arRow.States[i].State != _lastArRow.States[i].State)
                            {
                                sameStates = false;
                                break;
                            }
                        }
                        if (sameStates)
                        {
                            return _lastMigrationInfo;
                        }
                    }
                }
            }
            var link = Schema.GetLinkByState(end, targetState);
            if (link == null)
            {
                // The message names the end state and the target state that have no link between
                // them.
                throw new KDBusinessException("#####", string.Format(ResManager.LoadKDString("状态{0}不允许直接迁移到{1}状态。", "002002030002272", SubSystemType.BOS, new object[0]), end.Name, targetState.Name));
            }
            // Next states of the end state within the link group; CanUse treats a row that has any
            // of them filled as already consumed.
            var groups = end.GetNextStates(link.LinkGroup).ToArray();
            _lastArRow = arRow;
            _lastTargetState = targetState;
            _lastMigrationInfo = new MigrationInfo
            {
                Link = link,
                SourceNextStatesGroup = groups,
                SourceStates = arRow.States.Select(p => Schema.States[p.State]).ToArray(),
                TargetNextStates = targetState.GetNextStates().ToArray()
            };
            return _lastMigrationInfo;
        }

        /// <summary>
        /// Single-entry cache for articulation-free deletes, keyed only by the target state.
        /// </summary>
        private MigrationInfo _lastMigrationInfo2;
        private BusinessStateElement _lastTargetState2;

        private MigrationInfo GetWithoutArticulationInfo(BusinessStateElement targetState)
        {
            if (_lastMigrationInfo2 != null && _lastTargetState2 != null)
            {
                if (object.ReferenceEquals(_lastTargetState2, targetState) || _lastTargetState2.Key == targetState.Key)
                {
                    return _lastMigrationInfo2;
                }
            }
            _lastTargetState2 = targetState;
            // Only TargetNextStates is filled; Link and SourceStates stay null, and
            // CanUseForUnApply checks SourceStates for null.
            _lastMigrationInfo2 = new MigrationInfo
            {
                TargetNextStates = targetState.GetNextStates().ToArray()
            };
            return _lastMigrationInfo2;
        }
        /// <summary>
        /// 是否可以处理，false表示不可以，可以处理的情况为：self状态为空，上一状态的datart匹配
        /// </summary>
        private bool CanUse(ArticulationRow<T> arRow, StateTrackerRow row, MigrationInfo migrationInfo)
        {
            //自己的同状态如果有值，且与arRow数据不相等，那么不能使用
            //已经使用过的就不要使用了
            foreach (var item in migrationInfo.SourceNextStatesGroup)
            {
                if (!row[item].IsEmpty)
                {
                    return false;
                }
            }
            // Each source state must carry the same CId on the row as on the articulation;
            // arRow.States is indexed by the state's Key.
            foreach (var item in migrationInfo.SourceStates)
            {
                DbIdentifier dbId = row[item];
                if (dbId.CId != arRow.States[item.Key].Id.CId)
                {
                    return false;
                }
            }
            // A row whose identifier for the link's target state has a nonzero IsInvalid is
            // skipped.
            if (row[migrationInfo.Link.TargetState].IsInvalid != 0)
            {
                return false;
            }
            return true;
        }
        protected virtual bool CanUseForUnApply(ArticulationRow<T> arRow, StateTrackerRow row, MigrationInfo migrationInfo)
        {
            // The target identifier is looked up once, stored on the row, and reused on every
            // later call, whatever TargetState is then.
            var targetStateDBId = row.CurrStateDbIdentifier;
            if (targetStateDBId == null)
            {
                targetStateDBId = row[TargetState];
                row.CurrStateDbIdentifier = targetStateDBId;
            }
            var id = targetStateDBId.Id;
            // A row whose target id is empty, "0" or a different id never matches.
            if (id == "" || id == "0" || id != arRow.Id.Id)
            {
                return false;
            }
            //如果有钩稽前置,那么必须相等
            if (migrationInfo.SourceStates != null)
            {
                foreach (var item in migrationInfo.SourceStates)
                {
                    var m = row[item];
                    if (row[item].CId != arRow.States[item.Key].Id.CId)
                    {
                        return false;
                    }
                }
            }
            //后续状态必须为空
            foreach (var item in migrationInfo.TargetNextStates)
            {
                if (!row[item].IsEmpty)
                {
                    return false;
                }
            }
            return true;
        }
        private bool CanOver(ArticulationRow<T> arRow, StateTrackerRow row, MigrationInfo migrationInfo)
        {
            // Looser than CanUse: only the source identifiers must match, and consumed or flagged
            // rows are allowed, since the row serves only as a template.
            var sourceState = migrationInfo.Link.SourceState;
            if (row[sourceState].CId != arRow.States[sourceState.Key].Id.CId)
            {
                return false;
            }
            foreach (var item in migrationInfo.SourceStates)
            {
                var m = row[item];
                if (row[item].CId != arRow.States[item.Key].Id.CId)
                {
                    return false;
                }
            }
            return true;
        }
        private bool CanUseForUnApplyReverse(KeyValuePair<BusinessStateElement, string>[] stateAndIds, StateTrackerRow row, MigrationInfo migrationInfo)
        {
            //必须被下级删除不能再使用了
            if (row[migrationInfo.Link.SourceState].IsEmpty && row[migrationInfo.Link.TargetState].IsEmpty)
            {
                // With no previous-state identifiers, any row with empty source and target
                // matches.
                foreach (var item in stateAndIds)
                {
                    DbIdentifier dbId = row[item.Key];
                    if (dbId.CId != item.Value)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        private KeyValuePair<BusinessStateElement, string>[] GetSourceInfo(StateTrackerRow row, BusinessStateElement sourceState)
        {
            // Only non-empty identifiers are kept, so states not set on the reversed row do not
            // narrow the search.
            var sts = sourceState.GetPreviousStates().ToArray();
            var arr = new List<KeyValuePair<BusinessStateElement, string>>();
            foreach (var item in sts)
            {
                DbIdentifier dbId = row[item];
                if (!dbId.IsEmpty)
                {
                    arr.Add(new KeyValuePair<BusinessStateElement, string>(item, dbId.CId));
                }
            }
            return arr.ToArray();
        }
        #region MigrationInfo
        /// <summary>
        /// 反向就一定是红冲退货情况
        /// </summary>
        protected sealed class MigrationInfo
        {
            public StateLinkElement Link;
            /// <summary>
            /// Next states of the source end within the link group, checked empty by CanUse.
            /// </summary>
            public BusinessStateElement[] SourceNextStatesGroup;
            /// <summary>
            /// States of the articulation row, in its order; null for articulation-free info.
            /// </summary>
            public BusinessStateElement[] SourceStates;
            /// <summary>
            /// Direct next states of the target, which CanUseForUnApply requires to be empty.
            /// </summary>
            public BusinessStateElement[] TargetNextStates;
            private BusinessStateElement[] _allNextStates;

            /// <summary>
            /// Computed on the first call and cached; a later change to Link does not refresh it.
            /// </summary>
            public BusinessStateElement[] GetTargetAllNextStates()
            {
                if (_allNextStates == null)
                {
                    _allNextStates = Link.TargetState.GetAllNextStates().Values.ToArray();
                }
                return _allNextStates;
            }
        }
        #endregion
    }
}
