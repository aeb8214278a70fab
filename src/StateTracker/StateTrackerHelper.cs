/*
 * Builds and runs SQL against a state tracker's table to find the amount available for moving
 * source rows from their current state to a bill's target state. GetTrackerData reads the current
 * state from the linked objects, checks that a link to the target exists and selects the rows
 * still in the current state. When the link has a group formula, it folds in each attached state's
 * rows with + or - through GetTrackerFormula and GetAttachStateSql. GetAttachState runs one
 * attached-state query on its own.
 */
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.StateTracker
{
    public class StateTrackerHelper
    {
        internal static DynamicObject[] GetTrackerData(Context ctx, DynamicObject[] linkObjs,
            BillTrackerElement billTracker, string targetId)
        {
            // The current state key is read from a field named after the bill tracker key plus
            // "SState"; for example, key "T1" gives "T1SState".
            string stateFieldName = string.Format("{0}SState", billTracker.Key);
            StateTrackerElement stateTracker = ConvertHelper.GetStateTracker(ctx, billTracker.StateTrackerID);

            // The first linked object with a non-empty state key alone decides the source table
            // and the current state for all of them.
            DynamicObject dynObj = linkObjs.FirstOrDefault(t => !string.IsNullOrEmpty(t[stateFieldName] as string));
            int sTableId = Convert.ToInt32(dynObj["STableId"]);
            string curStateKey = Convert.ToString(dynObj[stateFieldName]);
            string sourceFormId;
            ConvertHelper.GetSourceBusinessInfo(ctx, sTableId, out sourceFormId);

            string sqlAttachAmt = string.Empty;
            BusinessStateElement destState = stateTracker.States[billTracker.StateKey];
            BusinessStateElement currState = stateTracker.States[curStateKey];
            var dynObjIds = new List<long>();
            if (currState != null)
            {
                string trackerTable = stateTracker.TableName;
                StateLinkElement stateLink = stateTracker.GetLinkByState(currState, destState);
                // Without a link from the current state to the target state, the move is refused
                // with an exception.
                if (stateLink == null)
                {
                    throw new KDException("#####", string.Format(ResManager.LoadKDString("状态{0}不允许直接迁移到{1}状态。", "002002030002272", SubSystemType.BOS), currState.Name, destState.Name));
                }
                BusinessStateElement[] nextStatesInGroup = currState.GetNextStates(stateLink.LinkGroup).ToArray();

                List<string> whereList = new List<string>();
                foreach (BusinessStateElement item in nextStatesInGroup)
                {
                    whereList.Add(string.Format("a.{0}_CId Is null ", item.Key));
                }
                // A row must have no CId in any next state of the link group, unless its
                // target-state Id equals the given target id, so rows that have already moved on
                // are excluded; rows marked invalid in the current state are excluded too.
                string whereStates = string.Join(" and ", whereList);//下游的下游状态是不能出现的

                foreach (var t in linkObjs)
                    dynObjIds.Add(Convert.ToInt64(t["SId"]));

                string sqlIds = StringUtils.GetSqlWithCardinality(dynObjIds.Distinct().Count(), "@FId", 2);
                string sqlSource = "SELECT a.FID FPkId, a.{0}_TableId FTableId,a.{0}_Id FId, a.FAmount FROM {1} a Where ({2} or a.{3}_Id = @TargetId) and (a.{0}_IsInvalid IS NULL OR a.{0}_IsInvalid = 0)  and exists(" + sqlIds + " WHERE b.FId = a.{0}_Id)";
                sqlAttachAmt = string.Format(sqlSource, currState.Key, trackerTable, whereStates, destState.Key);

                if (stateLink.GroupFormula != null && !string.IsNullOrWhiteSpace(stateLink.GroupFormula.Formula))
                {
                    string formula = stateLink.GroupFormula.Formula;
                    TrackerFormula[] tfArr = GetTrackerFormula(formula);
                    foreach (TrackerFormula tf in tfArr)
                    {
                        string sqlAttach = GetAttachStateSql(trackerTable, currState.Key, nextStatesInGroup, tf.StateKey);
                        string sql = @"Select isnull(t0.FPKID,t1.FPKID) FPKID, isnull(t0.FTableId,t1.FTableId) FTableId,
                                        isnull(t0.FId,t1.FId) as FId, 
                                        isnull(t0.FAmount,0) {0} isnull(t1.FAmount,0) as FAmount 
                            from ({1}) t0 full join ({2}) t1 on t0.FId = t1.FId";
                        // Each formula term wraps the query so far in a full join with the
                        // attached state's rows on FId, adding or subtracting the amounts and
                        // treating a missing side as 0. Example: for one FId with a single row in
                        // each query, formula "+A,-B" with amounts 100, A 30 and B 20 gives
                        // (100+30)-20 = 110.
                        sqlAttachAmt = string.Format(sql, tf.Operator, sqlAttachAmt, sqlAttach);
                    }
                }
            }
            // This stays empty only when the current state key is not found in the tracker; null
            // is then returned and no query runs.
            if (string.IsNullOrEmpty(sqlAttachAmt))
            {
                return null;
            }
            // The same distinct id list feeds @FId for both the main query and every
            // attached-state query.
            var ps = new SqlParam[]
            {
                new SqlParam("@FId", DbType.String, dynObjIds.Distinct().ToArray()),
                new SqlParam("@TargetId", DbType.String, targetId)
            };
            var dsAttachAmt = DBUtils.ExecuteDynamicObject(ctx, sqlAttachAmt, null, null, CommandType.Text, ps);

            return dsAttachAmt.ToArray();
        }

        internal static DynamicObjectCollection GetAttachState(Context context, string trackerTable, string sKey, BusinessStateElement[] nextStatesInGroup, string aKey, long[] ids)
        {
            string sql = GetAttachStateSql(trackerTable, sKey, nextStatesInGroup, aKey);
            var ps = new SqlParam[]
            {
                new SqlParam("@FId", DbType.String, ids)
            };
            return DBUtils.ExecuteDynamicObject(context, sql, null, null, CommandType.Text, ps);
        }

        internal static TrackerFormula[] GetTrackerFormula(string groupFormula)
        {
            List<TrackerFormula> tfList = new List<TrackerFormula>();
            // Terms are comma separated, and each is split at its first '+' or, if it has none, at
            // its first '-'; the text after that sign is the state key. Example: "+A, -B" yields
            // (+, A) and (-, B), while a term with neither sign or with nothing after the sign
            // throws.
            string[] formulaArr = groupFormula.Split(',');
            foreach (string f in formulaArr)
            {
                string op = "+";
                int idx = f.IndexOf('+');
                if (idx < 0)
                {
                    idx = f.IndexOf('-');
                    op = "-";
                }
                if (idx < 0)
                {
                    throw new Exception(ResManager.LoadKDString("表达式错误，应该包含“+”或“-”。", "002002030002275", SubSystemType.BOS));
                }
                string stateKey = f.Substring(idx + 1).Trim();
                if (string.IsNullOrWhiteSpace(stateKey))
                {
                    throw new Exception(ResManager.LoadKDString("可用量附加状态为空。", "002002030002278", SubSystemType.BOS));
                }
                tfList.Add(new TrackerFormula
                {
                    Operator = op,
                    StateKey = stateKey
                });
            }
            return tfList.ToArray();
        }

        internal static string GetAttachStateSql(string trackerTable, string sKey, BusinessStateElement[] nextStatesInGroup, string aKey)
        {
            // A row counts toward the attached state only if it has a CId in at least one next
            // state of the group and in the attached state aKey, and its source-state id is in the
            // @FId list.
            IEnumerable<string> nextKeys = nextStatesInGroup.Select(t => string.Format("{0}_CId Is not null ", t.Key));
            string wherenextKeys = string.Join(" or ", nextKeys);

            string sql = "SELECT Fid FPKID,{0}_TableId as FTableId,{0}_Id as FId, FAmount FROM {1} Where ({2}) and {3}_CId is not null and exists(select 1 FROM table(fn_StrSplit(@FId,',',1)) b WHERE b.FId = {0}_Id)";
            return string.Format(sql, sKey, trackerTable, wherenextKeys, aKey);
        }
    }

    /// <summary>
    /// 状态跟踪追踪的状态路径里的运算公式
    /// </summary>
    public class TrackerFormula
    {
        /// <summary>
        /// + - 号
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 状态标识
        /// </summary>
        public string StateKey { get; set; }
    }
}
