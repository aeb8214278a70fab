/*
 * Does the same state-change write-back as ConvertStateTracker, but queues engines instead of
 * running them. Each source table gets its own WriteBackEngineContext and up to two
 * WriteBackEngine objects, and each engine is appended to the per-thread WriteBackEngines list.
 * Nothing in this class calls Do on them. That list must already be assigned on the current thread
 * before DoWriteBack runs. Source-table lookup, plug-in cancelling and audit flag updates follow
 * the same steps as in ConvertStateTracker.
 */
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.StateTracker
{
    /// <summary>
    /// 状态引擎
    /// </summary>
    class NewConvertStateTracker<T> : StateTracker<T> where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 被反写表单的单据状态追踪器
        /// </summary>
        private BillTrackerElement _billTracker;

        /// <summary>
        /// 批量反写引擎列表
        /// One list per thread, started by StateTrackerApply.NewSave, so requests running at the
        /// same time do not share it.
        /// </summary>
        [ThreadStatic]
        public static List<WriteBackEngine> WriteBackEngines;
        /// <summary>
        /// 构造函数
        /// </summary>
        public NewConvertStateTracker(IStateTrackerDbService<T> dbService,
            StateTrackerElement schema, BillTrackerElement billTracker = null)
            : base(dbService, schema)
        {
            this._billTracker = billTracker;
        }

        /// <summary>
        /// 执行反写操作
        /// </summary>
        /// <param name="state">单据状态：提交、审核</param>
        /// <param name="rows">提交审核单的表行数据记录</param>
        internal override void DoWriteBack(BusinessStateElement state, StateTrackerRowCollection rows)
        {
            base.DoWriteBack(state, rows);
            // If no earlier state holds a nonzero table id, no query runs and no engine is queued.
            List<int> tableids = GetTableIds(state, rows);
            if (tableids.Count == 0)
            {
                return;
            }
            var sql = string.Format("select FTABLEID,FOBJECTTYPEID from {0} where ftableid in({1})", "T_META_TRACKERBILLTABLE", string.Join(",", tableids));
            DynamicObjectCollection transfers = DBUtils.ExecuteDynamicObject(this.Context, sql);
            IMetaDataService metaDataService = new MetaDataService();
            // The variable is declared outside the loop but assigned a new object for each table,
            // so engines queued for one table are never built on a context that a later table then
            // changes.
            WriteBackEngineContext engineContext;
            foreach (DynamicObject transfer in transfers)
            {
                engineContext = new WriteBackEngineContext();
                engineContext.Context = this.Context;
                engineContext.StateTrackerSchema = this.Schema;
                engineContext.TargetBusinessInfo = this.TargetBusinessInfo;
                engineContext.TargetBillTracker = this._billTracker;
                engineContext.TargetState = state;
                engineContext.CurrWriteBackOpType = this.CurrWriteBackOpType;
                engineContext.ServicePlugInProxy = this.EventsProxy;
                // FOBJECTTYPEID names the source form; whatever the metadata service loads for it
                // is cast to FormMetadata to get its BusinessInfo.
                engineContext.SourceBusinessInfo = ((FormMetadata)metaDataService.Load(this.Context, transfer.GetDynamicObjectItemValue<string>("FOBJECTTYPEID", ""))).BusinessInfo;

                if (this.EventsProxy != null)//引擎计算前
                {
                    WriteBackEventArgs eventArgs = new WriteBackEventArgs(this.Context, this.TargetBusinessInfo, engineContext.SourceBusinessInfo, this._billTracker);
                    this.EventsProxy.FireBeforeWriteback(eventArgs);
                    // A cancelled table queues no engines, and the loop moves on to the next one.
                    if (eventArgs.IsCancel)
                    {
                        continue;
                    }
                }
                this.ExecWriteBackEngine(rows, engineContext, transfer);//执行反写引擎
            }
        }

        /// <summary>
        /// 获取源单表Ids
        /// </summary>
        private static List<int> GetTableIds(BusinessStateElement state, StateTrackerRowCollection rows)
        {
            // Ids are distinct within each earlier state but can repeat across states; for
            // example, 5, 5, 7 under state A and 7 under state B give [5,7,7].
            var stateCaches = state.GetAllPreviousStates();

            var tableids = new List<int>();
            foreach (var cache in stateCaches)
            {
                BusinessStateElement wbstate = cache.Value;
                var row = rows.Where(p => p[wbstate] != null && p[wbstate].TableId != 0).Select(p => p[wbstate].TableId);
                tableids.AddRange(row.ToList().Distinct());
            }
            return tableids;
        }

        private void ExecWriteBackEngine(StateTrackerRowCollection rows, WriteBackEngineContext engineContext, DynamicObject item)
        {
            // Takes the first tracker on the source form that belongs to this state tracker and
            // has a view state keyed exactly like the target state; if none exists, the error
            // below stops the whole write-back.
            BillTrackerElement sourceBillTracker = engineContext.SourceBusinessInfo.GetForm().BillTrackers
                .Where(o => o.StateTrackerID == engineContext.TargetState.Parent.Id && o.ViewStates.Any(w => w.StateKey == engineContext.TargetState.Key)).FirstOrDefault();
            if (sourceBillTracker == null)
            {
                string _Message = string.Format(ResManager.LoadKDString("反写“{0}”错误,状态迁移图有变化，请刷新“{0}”上相应的反写规则。",
                    "002002030008149", SubSystemType.BOS), engineContext.SourceBusinessInfo.GetForm().Name);
                ////提示错误信息需要刷新
                throw new KDException("###", _Message);
            }

            engineContext.SourceBillTracker = sourceBillTracker;
            engineContext.SourceTableId = item.GetDynamicObjectItemValue<int>("FTABLEID", 0);
            engineContext.SourceState = engineContext.TargetState.Parent.States[engineContext.SourceBillTracker.StateKey];
            // Only rows whose identifier under the source state points at this table become the
            // engine's target data.
            engineContext.TargetData = rows.Where(o => o[engineContext.SourceState].TableId == item.GetDynamicObjectItemValue<int>("FTABLEID", 0)).ToList();

            //源单视图单据状态
            var viewStates = engineContext.SourceBillTracker.ViewStates;

            //判断反写条件Key一致
            var viewState = viewStates.FirstOrDefault(o => o.StateKey.Equals(engineContext.TargetState.Key, StringComparison.InvariantCultureIgnoreCase));
            // The tracker was picked for having a view state with exactly this key, so this
            // case-insensitive search always finds one.
            if (viewState != null)
            {
                if (!string.IsNullOrWhiteSpace(viewState.WriteBackFieldKey) || !string.IsNullOrWhiteSpace(viewState.ViewFieldKey))
                {
                    // The engine is queued, not run. A [ThreadStatic] field starts as null on
                    // every thread, so the Add below needs this thread's list to be assigned
                    // already.
                    var wbEngine = new WriteBackEngine(engineContext);
                    wbEngine.SourceViewState = viewState;
                    WriteBackEngines.Add(wbEngine);
                }
            }

            //取出状态弧线按组取值
            StateLinkElement link = Schema.GetLinkByState(engineContext.SourceState, engineContext.TargetState);
            // For the link between source and target state, a second engine is queued for the view
            // state keyed by the link group; both engines for a table are built on the same
            // context.
            if (link != null)
            {
                ViewStateElement groupState = viewStates.Where(t => t.StateKey == link.LinkGroup).FirstOrDefault();

                if (groupState != null)
                {
                    var wbEngine = new WriteBackEngine(engineContext);
                    wbEngine.SourceViewState = groupState;
                    WriteBackEngines.Add(wbEngine); 
                }
            }

        }

        /// <summary>
        /// 更新审核标志
        /// </summary>
        internal override void DoUpdateIsAudit(BusinessStateElement state, ArticulationSheetCollection<T> sheets, Boolean isAudit)
        {
            base.DoUpdateIsAudit(state, sheets, isAudit);
            // The base step runs even with no sheets; the SQL update is skipped then, and also
            // when the sheets hold no rows.
            if (sheets.Count == 0)
            {
                return;
            }
            var Ids = new List<string>();
            foreach (var sheet in sheets)
            {
                foreach (var row in sheet.Rows)
                {
                    // Each CId is quoted with inner single quotes doubled, and a null CId becomes
                    // ''.
                    Ids.Add(string.Format("'{0}'", (row.Id.CId ?? "").Replace("'", "''")));
                }
            }
            string TableName = state.Parent.TableName;
            if (Ids.Count == 0)
            {
                return;
            }

            // For state key K and isAudit false, this sets K_ISAUDIT = 0 on every row whose K_CID
            // is in the list.
            string sql = string.Format("UPDATE {0} SET {1}_ISAUDIT = {2} WHERE {1}_CID IN ({3})", TableName, state.Key, isAudit == true ? 1 : 0, string.Join(",", Ids));

            DBUtils.Execute(this.Context, sql);

        }

        /// <summary>
        /// 反审核时：检查存储的业务数据是否从已反写成功的记录
        /// </summary>
        protected override bool CanUseForUnApply(ArticulationRow<T> arRow, StateTrackerRow row, MigrationInfo migrationInfo)
        {
            return base.CanUseForUnApply(arRow, row, migrationInfo);
        }
    }
}
