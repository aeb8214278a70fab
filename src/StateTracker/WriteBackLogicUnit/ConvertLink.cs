/*
 * Fills source-bill rows with quantities summed from the state tracker table during write-back.
 * WriteBack collects the source-state ids from the filtered tracker rows. It then runs two grouped
 * queries through GetTrackerData: plain totals, and totals offset by the link's group formula
 * through GetAttachStatesSQL. For each row of the entity that holds the write field,
 * SetExtentedData sets the extended tracker properties and FillSourceData writes an amount into a
 * bill field. The engine's current operation type decides which field is loaded
 * (CustomReadFields), which field is filled (GetFieldKey) and whether all or only audited amounts
 * are written (SetAmount).
 */
using Kingdee.BOS.App.Core.PlugInProxy;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.App.Core.StateTracker.DataEntities;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Bill.PlugIn.WriteBackArgs;

namespace Kingdee.BOS.App.Core.StateTracker.WriteBackLogicUnit
{
    /// <summary>
    /// 联动取数
    /// </summary>
    public class ConvertLink : AbstractWriteBackLogicUnit
    {
        #region <Override>

        /// <summary>
        /// 自定义需自行加载的视图字段
        /// </summary>
        /// <returns></returns>
        public override Field[] CustomReadFields()
        {
            var fields = base.CustomReadFields().ToList();
            if (this.CurrSourceViewState != null)
            {
                // The field chosen here must match GetFieldKey, because FillSourceData writes into
                // that same field; other operation types add no field.
                switch (EngineContext.CurrWriteBackOpType)
                {
                    case WriteBackOpType.Save:
                    case WriteBackOpType.Delete:
                        if (!string.IsNullOrEmpty(this.CurrSourceViewState.ViewFieldKey))
                            fields.Add(this.SourceBusinessInfo.GetField(this.CurrSourceViewState.ViewFieldKey));
                        break;
                    case WriteBackOpType.Audit:
                    case WriteBackOpType.UnAudit:
                        if (!string.IsNullOrEmpty(this.CurrSourceViewState.WriteBackFieldKey))
                            fields.Add(this.SourceBusinessInfo.GetField(this.CurrSourceViewState.WriteBackFieldKey));
                        break;
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// 回写数据至源单值，由子类重写实现
        /// </summary>
        /// <param name="sourceEntitySet">源单数据集合</param>
        /// <param name="filterRowsBySource">按源单过滤后的追踪设数据行</param>
        public override void WriteBack(ExtendedDataEntitySet sourceEntitySet, IEnumerable<StateTrackerRow> filterRowsBySource)
        {
            // Base processing runs first; the schema state of the source bill then gives the
            // column prefix used in every query below.
            base.WriteBack(sourceEntitySet, filterRowsBySource);
            var soucestate = this.StateTrackerSchema.States[this.SourceBillTrackerInfo.StateKey];

            //获取当前单据标识集合
            var ids = filterRowsBySource
                .GroupBy(p => p[soucestate].Id)
                .Select(g => g.Key).ToArray();

            // With no source ids there is nothing to query or fill, so the plugin event at the end
            // is not raised either.
            if (ids.Length == 0)
                return;

            //直接取源单追踪数据
            var trackerObjs = this.GetTrackerData(soucestate, ids).ToArray();

            //取可用量
            var trackerObjsCanUse = this.GetTrackerData(soucestate, ids, true).ToArray();

            var fieldKey = SourceBillTrackerInfo.WriteFieldKey;
            var field = SourceBusinessInfo.GetField(fieldKey);

            ExtendedDataEntity[] srcEntityDatas;
            // Head-level fields are filled on the rows found under the fixed key FBillHead; any
            // other field uses the rows of its own entity.
            if (field.Entity is HeadEntity)
                srcEntityDatas = sourceEntitySet.FindByEntityKey("FBillHead");
            else
                srcEntityDatas = sourceEntitySet.FindByEntityKey(field.Entity.Key);
            foreach (var srcEntityData in srcEntityDatas)
            {
                // Extended values are set before the field is filled, and both steps test the same
                // ids, so rows outside the tracker get zeroed extended values and keep their field
                // value.
                this.SetExtentedData(trackerObjs, trackerObjsCanUse, srcEntityData, ids);
                this.FillSourceData(srcEntityData, trackerObjs, ids);
            }
            // Raised once after all rows, and only when a service plugin proxy exists.
            this.EngineContext.ServicePlugInProxy?.FireAfterConvertLinkWriteback(
                new AfterConvertLinkWritebackEventArgs(sourceEntitySet, this.EngineContext.Context,
                    this.EngineContext.SourceBusinessInfo, this.EngineContext.SourceState,
                    this.EngineContext.TargetState, this.EngineContext.StateTrackerSchema));
        }

        private DynamicObjectCollection GetTrackerData(BusinessStateElement soucestate, string[] ids, bool includeAttachStates = false)
        {
            const string sql = @"SELECT {0}_id, sum(famount) as famount,{1}_cid as fcid,{1}_isaudit as fisaudit from {2} 
                        where {0}_tableId={3} and ({4}) and exists(select 1 FROM table(fn_StrSplit(@FId,',',1)) b WHERE b.FId = {0}_Id) 
                        group by {0}_id, {1}_cid,{1}_isaudit";
            var link = this.StateTrackerSchema.GetLinkByState(soucestate, this.TargetState);
            var condition = string.Empty;
            var nextNotNullIdCondition = string.Empty;

            // With a link from source to target, a row counts if any next state of that link group
            // has a set, non-invalid CId, e.g. for next states A and B: (A_CId Is not null and
            // isnull(A_isinvalid,0)=0) or (B_CId ...); the second list drops the invalid test and
            // is used only by the formula joins.
            if (link != null)
            {
                var nextStates = soucestate.GetNextStates(link.LinkGroup);
                var condition_s = new List<string>();
                var notnull_s = new List<string>();
                foreach (var nextState in nextStates)
                {
                    condition_s.Add(string.Format("({0}_CId Is not null and isnull({0}_isinvalid,0)=0)",
                        nextState.Key));
                    notnull_s.Add(string.Format("{0}_CId Is not null ", nextState.Key));

                }
                condition = string.Join(" or ", condition_s);
                nextNotNullIdCondition = string.Join(" or ", notnull_s);
            }
            else
            {
                // Without a link only the target state is tested and nextNotNullIdCondition stays
                // empty, which is why the formula branch below also requires a link.
                condition = string.Format("({0}_CId Is not null and isnull({0}_isinvalid,0)=0)", this.TargetState.Key);
            }

            var trackerTableName = this.StateTrackerSchema.TableName;
            // Placeholders: 0 source state key, 1 target state key, 2 tracker table, 3 source
            // table id, 4 the condition built above.
            var currSQL = string.Format(sql, soucestate.Key, this.TargetState.Key, trackerTableName, this.SourceTableId, condition);

            #region 获取默认可算量
            if (includeAttachStates && link != null && link.GroupFormula != null
                && !string.IsNullOrWhiteSpace(link.GroupFormula.Formula))
            {
                var formula = link.GroupFormula.Formula;
                currSQL = GetAttachStatesSQL(trackerTableName, soucestate, nextNotNullIdCondition, currSQL, formula, this.TargetState);
            }
            #endregion 获取默认可算量
            // Duplicate ids are removed before they go into the parameter.
            var parameters = new[] { new SqlParam("@FId", DbType.String, ids.Distinct().ToArray()) };
            return DBUtils.ExecuteDynamicObject(this.Context, currSQL, null, null, CommandType.Text, parameters);
        }

        /// <summary>
        /// Wraps currSQL once per formula term, each time left-joining a per-id, per-target-CId
        /// total of tracker rows whose term state CId is set, and applying it with the term's
        /// operator reversed. Example: base FAmount 100, a '+' term totalling 30 and a '-' term
        /// totalling 10 give 100 - 30 = 70, then 70 + 10 = 80. Missing joins count as 0 through
        /// isnull, and fisaudit comes from the innermost query.
        /// </summary>
        private static string GetAttachStatesSQL(string trackerTableName, BusinessStateElement sourceState, string nextStatesIdNotNull, string currSQL, string formula, BusinessStateElement targetState)
        {
            // Each missing input throws a localized exception rather than building an incomplete
            // statement.
            if (string.IsNullOrWhiteSpace(trackerTableName))
                throw new Exception(ResManager.LoadKDString("没有指定状态追踪表。", "002002030002281",
                    SubSystemType.BOS, new object[0]));

            if (sourceState == null)
                throw new Exception(ResManager.LoadKDString("上游状态为空。", "002002030002284",
                    SubSystemType.BOS, new object[0]));

            if (string.IsNullOrWhiteSpace(currSQL))
                throw new Exception(ResManager.LoadKDString("获取默认可以量的SQL为空。", "002002030002290",
                    SubSystemType.BOS, new object[0]));

            if (string.IsNullOrWhiteSpace(formula))
                throw new Exception(ResManager.LoadKDString("可用量表达式为空。", "002002030002293",
                    SubSystemType.BOS, new object[0]));

            var formulas = StateTrackerHelper.GetTrackerFormula(formula);
            foreach (var f in formulas)
            {
                var toggleop = "-";
                if (f.Operator == "-")
                    toggleop = "+";

                var stateKey = f.StateKey;
                const string innerSqlTemplate = @"SELECT {0}_Id, sum(isnull(FAmount,0)) as famount,{4}_CId as fcid FROM {1} Where ({2}) and {3}_CId is not null and exists(select 1 FROM table(fn_StrSplit(@FId,',',1)) b WHERE b.FId = {0}_Id) Group by {0}_Id,{4}_CId";
                var innerSql = string.Format(innerSqlTemplate,
                    sourceState.Key,
                    trackerTableName, //1 源状态表名
                    nextStatesIdNotNull, //2 源状态下一步(时间戳第一步)的必须非空过滤条件
                    stateKey, //3 目标状态(时间戳第二步)的非空过滤条件
                    targetState.Key);
                // The join matches on both source id and fcid, so offsets apply per target CId; t0
                // rows with no match keep their amount.
                const string strSql1 = @"Select t0.{0}_Id, t0.FAmount {1} isnull(t1.FAmount,0) as FAmount,t0.fcid,t0.fisaudit from ({2}) t0 left join ({3}) t1 on t0.{0}_Id = t1.{0}_Id and t0.fcid = t1.fcid";
                var innerSql1 = string.Format(strSql1, sourceState.Key, toggleop, currSQL, innerSql);
                currSQL = innerSql1;
            }
            return currSQL;
        }


        private void FillSourceData(ExtendedDataEntity entityobj, DynamicObject[] trackerObjs, string[] ids)
        {
            // Nothing is written when the key for the operation type is empty or the row's Id is
            // not among the tracker ids.
            var propertyKey = this.GetFieldKey(this.CurrSourceViewState);
            if (string.IsNullOrWhiteSpace(propertyKey))
                return;
            var srcField = this.SourceBusinessInfo.GetField(propertyKey);
            //当前单据在追踪设内 填充可算量 本单数量 已算量
            if (ids.Contains(Convert.ToString(entityobj.DataEntity["Id"])))
            {
                //标识视图记录，可算量需要单独取数
                if (CurrSourceViewState.ViewStateType == ViewStateType.MARK)
                {
                    // For MARK view states, rows whose target CId is null are left out, so only
                    // amounts tied to a target record count.
                    var markObjs = trackerObjs.Where(t => t["fcid"] != null).ToArray();
                    this.SetAmount(markObjs, srcField, entityobj);
                }
                else
                {
                    this.SetAmount(trackerObjs, srcField, entityobj);
                }
            }
        }

        /// <summary>
        /// 获取视图读取源单单据的关联字段
        /// </summary>
        /// <param name="viewState"></param>
        /// <returns></returns>
        private string GetFieldKey(ViewStateElement viewState)
        {
            string propertyKey = string.Empty;
            // Save and Delete use the view field, Audit and UnAudit the write-back field; any
            // other operation type yields an empty key, which makes FillSourceData return early.
            switch (EngineContext.CurrWriteBackOpType)
            {
                case WriteBackOpType.Save:
                case WriteBackOpType.Delete:
                    propertyKey = viewState.ViewFieldKey;
                    break;
                case WriteBackOpType.Audit:
                case WriteBackOpType.UnAudit:
                    propertyKey = viewState.WriteBackFieldKey;
                    break;
            }
            return propertyKey;
        }

        /// <summary>
        /// Sets the tracker values of one row: ViewState gets all tracker amounts for its Id,
        /// Writeback only the audited ones, CanUseQty the formula-adjusted amounts.
        /// </summary>
        private void SetExtentedData(DynamicObject[] trackerObjs, DynamicObject[] trackerObjsCanUse,
            ExtendedDataEntity entityobj, string[] ids)
        {

            // Every row is reset first, so rows outside the tracker ids end with zero amounts and
            // IsAvailableData false, which PushHighLimitCheck reads to skip them.
            entityobj[ViewState_PropertyKey] = 0m;
            entityobj[CanUseQty_PropertyKey] = 0m;
            entityobj[Writeback_PropertyKey] = 0m;
            entityobj[IsAvailableData_PropertyKey] = false;

            if (ids.Contains(Convert.ToString(entityobj.DataEntity["Id"])))
            {
                entityobj[IsAvailableData_PropertyKey] = true; //追踪有记录 
                if (trackerObjs.Length > 0)
                {
                    // Tracker rows are matched on their first column, the source id, compared as
                    // Int64.
                    var dyobjs = trackerObjs.Where(t => LongEquals(t[0], entityobj.DataEntity["Id"]));
                    entityobj[ViewState_PropertyKey] =
                        dyobjs.Sum(o => OrmUtil.GetDynamicObjectItemValue<decimal>(o, "famount", 0m));//源单已算量

                    var auditObjs = trackerObjs.Where(t => LongEquals(t[0], entityobj.DataEntity["Id"]) && OrmUtil.GetDynamicObjectItemValue<bool>(t, "fisaudit", false));

                    if (auditObjs != null)
                    {
                        entityobj[Writeback_PropertyKey] =
                            auditObjs.Sum(o => OrmUtil.GetDynamicObjectItemValue<decimal>(o, "famount", 0m));
                    } //本单审核已算量
                }

                if (trackerObjsCanUse.Length > 0)
                {
                    // Uses the formula-adjusted result, so CanUseQty can differ from ViewState
                    // when the link has a group formula.
                    var dyobjsCanUse = trackerObjsCanUse.Where(t => LongEquals(t[0], entityobj.DataEntity["Id"]));

                    entityobj[CanUseQty_PropertyKey] =
                        dyobjsCanUse.Sum(
                            o => OrmUtil.GetDynamicObjectItemValue<decimal>(o, "famount", 0m));  //可算量
                }
            }
        }

        /// <summary>
        /// Both sums use the rows matching the row's Id: writeBackAmount covers all of them,
        /// currAmount only those with fisaudit true. E.g. rows of 5 (audited) and 3 (not audited)
        /// give 8 on Save/Delete and 5 on Audit/UnAudit; other operation types leave the field
        /// untouched.
        /// </summary>
        private void SetAmount(DynamicObject[] trackerObjs, Field field, ExtendedDataEntity entityobj)
        {
            decimal writeBackAmount = 0m;
            decimal currAmount = 0m;

            if (trackerObjs.Length > 0)
            {
                var writeAmounts = trackerObjs.Where(t => LongEquals(t[0], entityobj.DataEntity["Id"]) && OrmUtil.GetDynamicObjectItemValue<bool>(t, "fisaudit", false));
                var dyobjs = trackerObjs.Where(t => LongEquals(t[0], entityobj.DataEntity["Id"]));

                writeBackAmount = dyobjs.Sum(o => OrmUtil.GetDynamicObjectItemValue<decimal>(o, "famount", 0m));

                if (writeAmounts != null)
                {
                    currAmount = writeAmounts.Sum(o => OrmUtil.GetDynamicObjectItemValue<decimal>(o, "famount", 0m));
                }
            }

            switch (EngineContext.CurrWriteBackOpType)
            {
                case WriteBackOpType.Save:
                case WriteBackOpType.Delete:
                    entityobj.DataEntity[field.DynamicProperty] = writeBackAmount;
                    break;
                case WriteBackOpType.Audit:
                case WriteBackOpType.UnAudit:
                    entityobj.DataEntity[field.DynamicProperty] = currAmount;
                    break;
            }

        }

        /// <summary>
        /// Both sides are converted to Int64 so an id read from SQL and one from the data entity
        /// compare equal whatever their boxed type; null converts to 0, and a non-numeric string
        /// throws.
        /// </summary>
        private static bool LongEquals(object item1, object item2)
        {
            return object.Equals(Convert.ToInt64(item1), Convert.ToInt64(item2));
        }

        #endregion
    }
}
