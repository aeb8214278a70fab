using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.StateTracker;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Convertible
{
    /// <summary>
    /// Holds no per-call state; everything is passed through parameters except the static
    /// table-definition cache and its lock object.
    /// </summary>
    internal static class TrackHelper
    {
        /// <summary>
        /// Expands each node through its state diagrams, then adds cross-diagram route data to the
        /// nodes of the graph it worked on. With isFindAll it recurses on every node still marked
        /// CanExpand. The recursion ends once a pass leaves no expandable node, because each
        /// expanded node gets CanExpand set to false. A node only becomes expandable again when
        /// FillCrossStateRouteDatas finds data in another diagram for it. isCrossSameState is
        /// passed on as the isTrackState switch of GetBillTrackers.
        /// </summary>
        public static void TrackByStateDiagram(Context ctx,DynamicObject[] expandNodes,bool isFindAll=false,bool isCrossSameState=true)
        {
            //为第一次展开的节点建立临时的顶层父节点
            BuildBillNodeParent(expandNodes);
            BillTrackData expandBillTrackData = null;
            // The foreach casts every element to BillNode, so the array must hold only BillNode
            // instances or the cast throws.
            foreach (BillNode expandNodeItem in expandNodes)
            {
                BillNode expandNode = (BillNode)expandNodeItem;
                if (!expandNode.CanExpand)
                {
                    continue;
                }
                BusinessInfo expandNodeBusinessInfo = ConvertHelper.GetBusinessInfo(ctx, expandNode.FormKey);
                // A form with no link entities, or with no bill trackers, has nothing to trace in
                // this mode. It is marked non-expandable so later find-all passes and callers skip
                // it.
                if (expandNodeBusinessInfo.GetForm().LinkSet == null || expandNodeBusinessInfo.GetForm().LinkSet.LinkEntitys == null  || expandNodeBusinessInfo.GetForm().LinkSet.LinkEntitys.Count <= 0)
                {
                    //不存在关联关系的单据，不可展开
                    expandNode.CanExpand = false;
                    continue;
                }
                if (expandNodeBusinessInfo.GetForm().BillTrackers == null || expandNodeBusinessInfo.GetForm().BillTrackers.Count<=0)
                {
                    //单据未配置跟踪追溯设置
                    expandNode.CanExpand = false;
                    continue;
                }
                // Only the parent of the last node that reaches this point is kept and used for
                // the cross-diagram step below. Nodes attached by BuildBillNodeParent all share
                // one parent, so in that case it covers the whole batch.
                expandBillTrackData = expandNode.Parent;
                FillTrackByStates(ctx, expandNode, expandBillTrackData);
            }

            // Cross-diagram data is gathered once per call, after every node in the batch has been
            // expanded. It then sees all nodes the batch added with NodeState Normal.
            if (expandBillTrackData != null && expandBillTrackData.Nodes.Count > 0)
            {
                FillCrossStateProperties(ctx, expandBillTrackData, isCrossSameState);
            }

            //自动展开下一个节点
            if (isFindAll)
            {
                if (expandBillTrackData != null)
                {
                    // The next pass takes every expandable node of the graph, not only the new
                    // ones. Nodes already expanded are excluded only because their CanExpand was
                    // cleared.
                    List<BillNode> expandNodesList = expandBillTrackData.Nodes.Where(o => o.CanExpand).ToList();
                    if (expandNodesList != null && expandNodesList.Count > 0)
                    {
                        DynamicObject[] nodes = new DynamicObject[expandNodesList.Count];
                        for (int i = 0; i < expandNodesList.Count; i++)
                        {
                            nodes[i] = (DynamicObject)expandNodesList[i];
                        }
                        TrackByStateDiagram(ctx, nodes, isFindAll, isCrossSameState);
                    }
                }
            }
        }

        /// <summary>
        /// 根据关联复制逻辑获取单据
        /// </summary>
        /// <param name="targetBill">定向追踪的目标节点</param>
        /// <param name="onlyDirectLinkBill">只查找直接关联单据</param>
        public static void TrackByLinkCopy(Context ctx, DynamicObject[] expandNodes, BillNode targetBill = null, bool onlyDirectLinkBill = true)
        {
            //为第一次展开的节点建立临时的顶层父节点
            BuildBillNodeParent(expandNodes);

            // Each node is expanded once here and then marked non-expandable, whether or not any
            // linked document was found.
            foreach (BillNode expandNodeItem in expandNodes)
            {
                BillNode expandNode = (BillNode)expandNodeItem;
                if (!expandNode.CanExpand)
                {
                    continue;
                }

                // Upward tracking reads the node's own form's link table in GetUpTrackLinkRecords,
                // so a form without link entities can't go up. Downward tracking uses the target
                // forms' link settings instead, so it has no such check here.
                if (expandNode.NodeDirection == TrackDirection.Up)
                {
                    BusinessInfo expandNodeBusinessInfo = ConvertHelper.GetBusinessInfo(ctx, expandNode.FormKey);
                    if (expandNodeBusinessInfo.GetForm().LinkSet == null || expandNodeBusinessInfo.GetForm().LinkSet.LinkEntitys == null || expandNodeBusinessInfo.GetForm().LinkSet.LinkEntitys.Count <= 0)
                    {
                        //不存在关联关系的单据，不可展开
                        expandNode.CanExpand = false;
                        continue;
                    }
                }

                BillTrackData expandBillTrackData = expandNode.Parent;
                TrackLinkCopyBills(ctx, expandNode, expandBillTrackData, targetBill, onlyDirectLinkBill);
                expandNode.CanExpand = false;
            }
        }

        #region 基于状态迁移图的追溯逻辑
        /// <summary>
        /// Processes only route data flagged IsCrossStateDiagram, which are the entries that still
        /// need a diagram lookup. It then closes the node for further expansion. The loop runs over
        /// a copied list, so route data added to node collections during tracking doesn't disturb
        /// it.
        /// </summary>
        private static void FillTrackByStates(Context ctx, BillNode expandNode, BillTrackData expandBillTrackData)
        {
            List<StateRouteData> crossStateRouteDatas = expandNode.NodeData.Where(o => o.IsCrossStateDiagram == true).ToList();
            crossStateRouteDatas.ForEach(stateRouteData =>
            {
                FillTrackByState(ctx, expandNode, expandBillTrackData, stateRouteData);
            });
            expandNode.CanExpand = false;
        }

        /// <summary>
        /// Looks up the route's diagram and state, collects every reachable earlier and/or later
        /// state for the node's direction, and reads the tracker rows whose current-state CID is
        /// one of the route's LinkCIds. Those rows are handed to BuildStateRouteBills. Clearing
        /// IsCrossStateDiagram at the end keeps FillTrackByStates from processing this route again.
        /// </summary>
        private static void FillTrackByState(Context ctx, BillNode expandNode, BillTrackData expandBillTrackData, StateRouteData stateRouteData)
        {
            //LinkIds
            List<string> linkCIDs = stateRouteData.DataDetails.Select(o => o.LinkCId).ToList();

            StateTrackerElement stateTrackerElement = null;
            BusinessStateElement expandStateElement = null;
            //状态迁移图
            stateTrackerElement = ConvertHelper.GetStateTracker(ctx, stateRouteData.StateTrackDiagramKey);
            // A route that names a diagram which can no longer be loaded aborts the whole tracking
            // call with a KDException carrying a localized message.
            if (stateTrackerElement == null)
            {
                string tipMessage = string.Format(ResManager.LoadKDString("标识为{0}的状态迁移图已经不存在了！", "002002030001837", SubSystemType.BOS),
                    stateRouteData.StateTrackDiagramKey);
                throw new KDException("FindStateTrackDiagram", tipMessage);
            }

            List<string> linkStates = new List<string>();

            expandStateElement = stateTrackerElement.States.FirstOrDefault(o => o.Key == stateRouteData.StateKey);
            // If the diagram no longer has the route's state, the method returns before the flag
            // reset at its end. The route therefore keeps IsCrossStateDiagram set.
            if (expandStateElement == null)
            {
                return;
            }

            // For direction All both sets are added, so the query below also returns columns for
            // states on either side. For example, with A→B→C expanded at B, linkStates becomes A
            // then C.
            switch (expandNode.NodeDirection)
            {
                case TrackDirection.All:
                    linkStates.AddRange(expandStateElement.GetAllPreviousStates().Values.Select(o => o.Key).ToList());
                    linkStates.AddRange(expandStateElement.GetAllNextStates().Values.Select(o => o.Key).ToList());
                    break;
                case TrackDirection.Up:
                    linkStates.AddRange(expandStateElement.GetAllPreviousStates().Values.Select(o => o.Key).ToList());
                    break;
                case TrackDirection.Down:
                    linkStates.AddRange(expandStateElement.GetAllNextStates().Values.Select(o => o.Key).ToList());
                    break;
                default:
                    break;
            }
            if (linkStates != null && linkStates.Count > 0)
            {

                // One query fetches every tracker row for the route's CIDs. The later filters work
                // on this in-memory list, so each recursion step can narrow the same rows without
                // going back to the database.
                List<DynamicObject> trackerRecordsList = GetTrackerDataByState_CID(ctx, linkCIDs, stateRouteData.StateKey, stateTrackerElement.TableName, linkStates);

                if (trackerRecordsList.Count >= 1)
                {
                    BuildStateRouteBills(ctx, trackerRecordsList, stateTrackerElement, expandStateElement, expandNode, expandBillTrackData);
                }
            }
            // Set even when no linked states or rows were found, so a route whose state exists is
            // looked up only once.
            stateRouteData.IsCrossStateDiagram = false;
        }

        /// <summary>
        /// 获取跟踪数据详情
        /// </summary>
        private static List<DynamicObject> GetTrackerDataByState_CID(Context ctx, List<string> linkCIDs, string currentState, string stateTrackerTable, List<string> linkStates)
        {
            // The select list starts with FAmount and then adds a TABLEID, ID and CID column
            // triple per state. For current state S1 and linked states S0 and S2 it reads
            // FAmount,S1_TABLEID,S1_ID,S1_CID,S0_TABLEID,S0_ID,S0_CID,S2_TABLEID,S2_ID,S2_CID.
            StringBuilder strFieldsSQl = new StringBuilder();
            strFieldsSQl.Append("FAmount");
            strFieldsSQl.Append(",");
            strFieldsSQl.Append(string.Format("{0}_TABLEID,{0}_ID,{0}_CID", currentState));
            linkStates.ForEach(item =>
            {
                // The builder already holds FAmount and the current-state triple at this point, so
                // this test always passes and every linked-state triple gets a leading comma.
                if (strFieldsSQl.ToString().Length > 0)
                {
                    strFieldsSQl.Append(",");
                }
                strFieldsSQl.Append(string.Format("{0}_TABLEID,{0}_ID,{0}_CID", item));
            });
            StringBuilder sqlParam = new StringBuilder();
            linkCIDs.ForEach(o =>
            {
                if (sqlParam.Length > 0)
                {
                    sqlParam.Append(",");
                }
                // Each CID becomes a quoted SQL string literal with embedded single quotes
                // doubled, and a null CID becomes an empty literal. For example, ab'c is written
                // as 'ab''c'.
                sqlParam.Append(string.Format("'{0}'", (o ?? "").Replace("'", "''")));
            });
            // Rows are matched on the current state's CID column against the literal list. The
            // table name and column prefixes come from diagram metadata and are inserted as text.
            DynamicObjectCollection dyc = DBUtils.ExecuteDynamicObject(ctx , string.Format("select {0} from {1} where {2}_CID in ({3}) ", strFieldsSQl, stateTrackerTable, currentState, sqlParam.ToString()));
            if (dyc != null)
            {
                return dyc.ToList();
            }
            // Callers receive null rather than an empty list when the database helper returns no
            // collection.
            return null;
        }

        /// <summary>
        /// 根据跟踪数据设置源单据与目标单据
        /// </summary>
        private static void BuildStateRouteBills(Context ctx, List<DynamicObject> trackRecords, StateTrackerElement stateTrackerElement, BusinessStateElement expandStateElement, BillNode expandNode, BillTrackData expandBillTrackData)
        {
            //源单据一定是扩展节点

            switch (expandNode.NodeDirection)
            {
                // Direction All walks upward first and then downward, from the same node with the
                // same tracker rows.
                case TrackDirection.All:
                    BuildStateRouteBill(ctx, trackRecords, stateTrackerElement, expandStateElement, expandNode, expandBillTrackData, TrackDirection.Up);
                    BuildStateRouteBill(ctx, trackRecords, stateTrackerElement, expandStateElement, expandNode, expandBillTrackData, TrackDirection.Down);
                    break;
                case TrackDirection.Up:
                    BuildStateRouteBill(ctx, trackRecords, stateTrackerElement, expandStateElement, expandNode, expandBillTrackData, TrackDirection.Up);
                    break;
                case TrackDirection.Down:
                    BuildStateRouteBill(ctx, trackRecords, stateTrackerElement, expandStateElement, expandNode, expandBillTrackData, TrackDirection.Down);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 构建按状态方式追溯的单据
        /// </summary>
        /// <param name="trackDirection">追溯方向</param>
        private static void BuildStateRouteBill(Context ctx, List<DynamicObject> trackRecords, StateTrackerElement stateTrackerElement, BusinessStateElement expandStateElement, BillNode expandNode, BillTrackData expandBillTrackData, int trackDirection)
        {
            // Walks one step of the diagram from expandStateElement in trackDirection, then
            // recurses from the node it reached, until a state has no adjacent states or the
            // filters leave no rows. The expanded node is the target when going up and the source
            // when going down. The other end of each step is created or reused by BuildBillNode.
            BusinessStateElement sourceStateElement = null;
            BusinessStateElement targetStateElement = null;
            BillNode sourceNode = null;
            BillNode targetNode = null;
            List<string> linkStateKeys = null;
            BillNode trackNode = null;
            BusinessStateElement trackStateElement = null;
            // Going up, only the immediate previous states are linked states. States further back
            // are reached by the recursion, one step at a time.
            if (trackDirection == TrackDirection.Up)
            {
                targetStateElement = expandStateElement;
                targetNode = expandNode;
                // sourceNode and targetNode are still null at these assignments, so trackNode
                // starts as null in both branches and is set by BuildBillNode through its ref
                // parameter.
                trackNode = sourceNode;
                linkStateKeys = targetStateElement.GetPreviousStates().Select(o => o.Key).ToList();
            }
            else if (trackDirection == TrackDirection.Down)
            {
                sourceStateElement = expandStateElement;
                sourceNode = expandNode;
                trackNode = targetNode;
                linkStateKeys = sourceStateElement.GetNextStates().Select(o => o.Key).ToList();
            }
            else
            {
                return;
            }

            // A state with no adjacent states in this direction ends this branch of the recursion.
            if (linkStateKeys.Count <= 0)
            {
                return;
            }
           

            // The lambda captures the local variables, so sourceNode, targetNode, trackNode and
            // the state elements changed in one iteration carry over into the next. In the Up
            // direction targetNode stays the expanded node while sourceNode is replaced with each
            // linked node.
            linkStateKeys.ForEach(linkStateKey =>
            {
                if (trackDirection == TrackDirection.Up)
                {
                    sourceStateElement = stateTrackerElement.States.FirstOrDefault(o => o.Key == linkStateKey);
                    trackStateElement = sourceStateElement;
                }
                else if (trackDirection == TrackDirection.Down)
                {
                    targetStateElement = stateTrackerElement.States.FirstOrDefault(o => o.Key == linkStateKey);
                    trackStateElement = targetStateElement;
                }

                // Rows are narrowed twice: first to those that moved directly between the two
                // states with no intermediate state set, then to those not already accounted for
                // by another state of the linked form.
                List<DynamicObject> linkTrackRecords = FilterDirectTrackRecords(trackRecords, trackDirection, sourceStateElement, targetStateElement);
                linkTrackRecords = FilterSameStateTrackRecords(ctx, linkTrackRecords, expandStateElement, linkStateKey, stateTrackerElement, trackDirection);

                if (linkTrackRecords == null || linkTrackRecords.Count <= 0)
                {
                    // Returning from the lambda skips only the current linked state; the ForEach
                    // continues with the next key.
                    return;
                }

                // BuildBillNode writes back through the refs. After it runs, trackNode is the node
                // for linkStateKey and it is stored as sourceNode (Up) or targetNode (Down), so
                // the link below connects the right pair.
                BuildBillNode(ctx, linkTrackRecords,
                   ref sourceNode, ref targetNode, ref trackNode,
                   expandBillTrackData, stateTrackerElement,
                   linkStateKey, trackDirection);

                // The link records which rows moved from the source state to the target state. Its
                // detail ids come from the target state's columns.
                BuildLinkNode(ctx, linkTrackRecords, sourceNode, targetNode, expandBillTrackData, stateTrackerElement.Id, sourceStateElement.Key, targetStateElement.Key);

                // The recursion continues from the node just reached, using its state as the new
                // expanded state and only the filtered rows as the pool. For example, C→B→A going
                // up first links B to C and then, from B, links A to B.
                BuildStateRouteBill(ctx, linkTrackRecords, stateTrackerElement, trackStateElement, trackNode, expandBillTrackData, trackDirection);
            });

        }

        /// <summary>
        /// 构建当前节点数据
        /// </summary>
        /// <param name="trackDirection">追溯方向</param>
        private static void BuildBillNode(Context ctx, List<DynamicObject> linkTrackRecords,
                                                ref BillNode sourceNode, ref BillNode targetNode, ref BillNode trackNode,
                                                BillTrackData expandBillTrackData, StateTrackerElement stateTrackerElement,
                                                string linkStateKey, int trackDirection)
        {
            // Column names are derived from the linked state key. For state S2 they are
            // S2_TABLEID, S2_ID and S2_CID.
            string state_TABLEIDField = string.Format("{0}_TABLEID", linkStateKey);
            string state_IDField = string.Format("{0}_ID", linkStateKey);
            string state_CIDField = string.Format("{0}_CID", linkStateKey);

            string linkId = "0";
            decimal linkAmount = 0M;
            int table_ID = 0;
            // The form is resolved from the table id of the first row only, so all rows passed in
            // are treated as belonging to one form. A missing value leaves table id 0.
            if (linkTrackRecords.FirstOrDefault() != null
                   && linkTrackRecords.FirstOrDefault()[state_TABLEIDField] != null)
            {
                table_ID = Convert.ToInt32(linkTrackRecords.FirstOrDefault()[state_TABLEIDField]);
            }
            string FormKey = ConvertHelper.GetFormIDByTableId(ctx, table_ID.ToString());
            BusinessInfo linkDataBusinessInfo = GetBusinessInfoByFormKey(ctx, FormKey);
            // IsCreateBillNode may already set trackNode, sourceNode and targetNode to an existing
            // node of the same form. When it asks for a new node, trackNode is overwritten below
            // and the ends are reassigned.
            bool IsCreateNode = IsCreateBillNode(expandBillTrackData, ref sourceNode, ref targetNode, ref trackNode, trackDirection, FormKey);
            if (IsCreateNode)
            {
                trackNode = expandBillTrackData.AddNode(FormKey, linkDataBusinessInfo.GetForm().Name[ctx.UserLocale.LCID], null);
                // HasViewPermission returns false only when the form is under permission control
                // and no organization is returned, so the node is locked in that case.
                trackNode.IsLock = !HasViewPermission(ctx, FormKey);
            }
            trackNode.NodeDirection = trackDirection;
            trackNode.FormKey = FormKey;
            // The node just reached becomes the source when walking up and the target when walking
            // down, matching what BuildStateRouteBill expects for the link.
            if (trackDirection == TrackDirection.Up)
            {
                sourceNode = trackNode;
            }
            else
            {
                targetNode = trackNode;
            }
            // The route data is marked as already resolved in this diagram. FillTrackByStates
            // therefore won't look it up again, and FillCrossStateProperties can treat it as a
            // tracked route.
            StateRouteData stateRouteData = trackNode.AddStateRouteData(table_ID.ToString(), linkStateKey, stateTrackerElement.Id);
            stateRouteData.IsCrossStateDiagram = false;
            // One detail is added per distinct CID. It takes the ID of the first row with that CID
            // and the FAmount summed over all rows with that CID. For example, two rows with CID
            // c1, ID 7 and amounts 10 and 5 give the detail (7, 15, c1). CIDs already present in
            // the route data are skipped, so reaching the same node again adds no duplicates.
            List<string> linkCIds = linkTrackRecords.Select(o => Convert.ToString(o[state_CIDField])).Distinct().ToList();
            foreach (string linkCId in linkCIds)
            {
                if (!stateRouteData.DataDetails.Any(o => o.LinkCId == linkCId))
                {
                    DynamicObject linkData = linkTrackRecords.Where(o => Convert.ToString(o[state_CIDField]) == linkCId).FirstOrDefault();
                    if (linkData != null)
                    {
                        linkId = linkData != null ? linkData[state_IDField].ToString() : "0";
                        linkAmount = linkTrackRecords.Where(o => Convert.ToString(o[state_CIDField]) == linkCId).Sum(o => Convert.ToDecimal(o["FAmount"]));
                        stateRouteData.AddDetail(linkId, linkAmount, linkCId);
                    }
                }
            }
        }

        /// <summary>
        /// 构建关联关递节点
        /// </summary>
        private static void BuildLinkNode(Context ctx, List<DynamicObject> linkTrackRecords,
                                                BillNode sourceNode, BillNode targetNode,
                                                BillTrackData expandBillTrackData,
                                                string stateDiagramId,
                                                string sourceStateKey, string targetStateKey)
        {
            // Column names come from both ends: the source state's ID column and the target
            // state's TABLEID, ID and CID columns, plus FAmount.
            string sourceState_IDField= string.Format("{0}_ID", sourceStateKey);
            string targetState_TABLEIDField = string.Format("{0}_TABLEID", targetStateKey);
            string targetState_IDField = string.Format("{0}_ID", targetStateKey);
            string targetState_CIDField = string.Format("{0}_CID", targetStateKey);
            string link_AmoutField = "FAmount";
            // A link between the same two nodes is reused, so several diagram steps or states
            // between the same forms collect their details on one edge. Its lock follows the
            // target form's permission.
            BillLink billLink = expandBillTrackData.GetLinkByNode(sourceNode, targetNode);
            if (billLink == null)
            {
                billLink = expandBillTrackData.AddLink(sourceNode, targetNode);
                billLink.IsLock = !HasViewPermission(ctx, targetNode.FormKey);
            }
            int targetTable_ID = 0;
            // As for nodes, the table id is read from the first row only and defaults to 0 when
            // that column is empty.
            if (linkTrackRecords.FirstOrDefault() != null && linkTrackRecords.FirstOrDefault()[targetState_TABLEIDField] != null)
            {
                targetTable_ID = Convert.ToInt32(linkTrackRecords.FirstOrDefault()[targetState_TABLEIDField]);
            }

            StateRouteData stateRouteData = billLink.AddStateRouteData(targetTable_ID.ToString(), targetStateKey, stateDiagramId);
            linkTrackRecords.ForEach(o =>
            {
                string sourceLinkCId = "0";
                string linkId = "0";
                string linkCId = "0";
                
                decimal linkAmount = 0M;
                // Unlike BuildBillNode, each row adds its own detail with no aggregation. The
                // detail holds the target ID, FAmount, the target CID and, in sourceLinkCId, the
                // source state's ID column. All three null checks test the source ID column, so
                // when it is null every id field becomes an empty string.
                sourceLinkCId = o[sourceState_IDField] != null ? Convert.ToString(o[sourceState_IDField]) : "";
                linkId = o[sourceState_IDField] != null ? Convert.ToString(o[targetState_IDField]) : "";
                linkCId = o[sourceState_IDField] != null ? Convert.ToString(o[targetState_CIDField]) : "";
                // A missing FAmount counts as zero.
                linkAmount = o[link_AmoutField] != null ? Convert.ToDecimal(o[link_AmoutField]) : 0M;
                stateRouteData.AddDetail(linkId, linkAmount, linkCId, sourceLinkCId);
            });
        }

        /// <summary>
        /// This is a process-wide cache shared by all callers under a lock, keyed by table
        /// number. It is never evicted.
        /// </summary>
        private static Dictionary<string, TableDefine> TableNumberDefine = new Dictionary<string, TableDefine>();

        /// <summary>
        /// Guards TableNumberDefine; GetTableDefineByTableNumber reads and writes the dictionary
        /// only while holding it.
        /// </summary>
        private static readonly object TableNumberDefineLock = new object();

        /// <summary>
        /// 判断是否创建新节点
        /// </summary>
        private static bool IsCreateBillNode(BillTrackData expandBillTrackData, ref BillNode sourceNode, ref BillNode targetNode, ref BillNode trackNode, int trackDirection, string formKey)
        {
            // Returns true when BuildBillNode must add a new node and false when an existing
            // Normal node of the same form can be merged. A new node is needed when no such node
            // exists, when merging would make the source and target the same node, or when
            // IsMergeNode reports that the link would create a cycle.
            bool isCreateBillNode = false;
            if (expandBillTrackData.Nodes.Any(o => o.FormKey == formKey && o.NodeState == NodeState.Normal))
            {
                // The lookup picks the first node with this form key in any state, while the Any
                // test above checks for one in Normal state.
                trackNode = expandBillTrackData.Nodes.FirstOrDefault(o => o.FormKey == formKey);
                //1.如果当前节点与源/目标节点重复，合并节点   
                //2.如果源节点与目标节点相同，合并节点
                if (trackDirection == TrackDirection.Up)
                {
                    sourceNode = trackNode;
                }
                else
                {
                    targetNode = trackNode;
                }
                // Reaching the same node from both ends would make a link from a node to itself,
                // so a separate node is created instead.
                if (sourceNode == targetNode)   
                {
                    isCreateBillNode = true;
                }
                // For example, going up from PO to a form R that already has a node: if R is
                // downstream of PO already, merging would close a loop, IsMergeNode returns false,
                // and R gets a second node.
                if (!IsMergeNode(expandBillTrackData, sourceNode, targetNode))
                {
                    isCreateBillNode = true;
                }
            }
            else
            {
                isCreateBillNode = true;
            }
            return isCreateBillNode;
        }

        /// <summary>
        /// 筛选与迁移图直接相邻的跟踪数据
        /// </summary>
        private static List<DynamicObject> FilterDirectTrackRecords(List<DynamicObject> trackRecords, int trackDirection, BusinessStateElement sourceStateElement, BusinessStateElement targetStateElement)
        {
            // Keeps only rows that went straight from one state to its neighbour. A row qualifies
            // when both endpoint CIDs are non-empty and every state lying strictly between the two
            // in the diagram has an empty CID. Null or empty input is returned unchanged.
            if (trackRecords == null || trackRecords.Count <= 0)
            {
                return trackRecords;
            }
            List<DynamicObject> linkTrackRecords = null;
            string expandStateKey = "";
            string linkStateKey = "";
            if (trackDirection == TrackDirection.Up)
            {
                expandStateKey = targetStateElement.Key;
                linkStateKey = sourceStateElement.Key;
            }
            else if (trackDirection == TrackDirection.Down)
            {
                expandStateKey = sourceStateElement.Key;
                linkStateKey = targetStateElement.Key;
            }
            //中间迁移状态
            List<string> middleStates = null;

            // Intermediate states are those both reachable after the source and leading to the
            // target. In a diagram with A→B, B→C and A→C, stepping between A and C gives
            // intermediate state B, so rows that went through B are dropped here.
            middleStates = sourceStateElement.GetAllNextStates().Keys.ToList();
            // ToList runs before the assignment, so the filter lambda still reads the list built
            // from the source's next states.
            middleStates = targetStateElement.GetAllPreviousStates().Keys.Where(key => middleStates.Contains(key)).ToList();
            
            string expandState_CIDField = string.Format("{0}_CID", expandStateKey);
            string linkState_CIDField = string.Format("{0}_CID", linkStateKey);


            //筛选与传入迁移状态直接相邻的跟踪数据
            //跟踪数据的扩展状态ID=不为空，且与传入的状态迁移状态ID无关
            linkTrackRecords = trackRecords.Where(o => {
                bool isDirectTrackRecord = true;
                // A row without a CID in either endpoint column never reached one of the two
                // states and can't link them.
                if (o[expandState_CIDField] == null || o[expandState_CIDField].ToString().Length <= 0 || o[linkState_CIDField] == null || o[linkState_CIDField].ToString().Length <= 0)
                {
                    isDirectTrackRecord = false;
                    return isDirectTrackRecord;
                }
                // Any non-empty intermediate CID means the row took a longer path. That path is
                // picked up by the step through the intermediate state instead.
                foreach (string middleState in middleStates)
                {
                    string middleState_CIDField = string.Format("{0}_CID", middleState);
                    if (o[middleState_CIDField] != null && o[middleState_CIDField].ToString().Length > 0)
                    {
                        isDirectTrackRecord = false;
                        return isDirectTrackRecord;
                    }
                }
                return isDirectTrackRecord;
            }).ToList();

            middleStates.Clear();
            return linkTrackRecords;
        }

        /// <summary>
        /// 搜索跟踪数据是否有覆盖行为，如果有修改linkStateKey为当前的状态
        /// </summary>
        private static List<DynamicObject> FilterSameStateTrackRecords(Context ctx, List<DynamicObject> trackRecords, BusinessStateElement expandStateElement ,string linkStateKey, StateTrackerElement stateTrackerElement,int trackDirection)
        {
            // Drops rows that reached the expanded state through another state at which the linked
            // form is also tracked in this diagram. Such rows belong to that other occurrence of
            // the form. Null or empty input, or a linked form without trackers, leaves the rows
            // unchanged.
            if (trackRecords == null || trackRecords.Count <= 0)
            {
                return trackRecords;
            }

            List<string> middleStates = null;
            string state_TABLEIDField = string.Format("{0}_TABLEID", linkStateKey);
            List<DynamicObject> linkTrackRecords = null;

            // The linked form is resolved from the first row's table id for the linked state, so
            // all rows are treated as belonging to one form.
            int table_ID = Convert.ToInt32(trackRecords.FirstOrDefault()[state_TABLEIDField]);
            string FormKey = ConvertHelper.GetFormIDByTableId(ctx, table_ID.ToString());
            BusinessInfo linkDataBusinessInfo = GetBusinessInfoByFormKey(ctx, FormKey);
            if (linkDataBusinessInfo.GetForm().BillTrackers == null || linkDataBusinessInfo.GetForm().BillTrackers.Count<0)
            {
                return trackRecords;
            }
            // Collects the other states the linked form is tracked at in the same diagram,
            // excluding the linked state itself.
            middleStates = linkDataBusinessInfo.GetForm().BillTrackers.Where(o => o.StateTrackerID == stateTrackerElement.Id && o.StateKey != linkStateKey)
                                                                                                        .Select(o => o.StateKey).ToList();

            // ToList materializes the state elements before middleStates is cleared and refilled
            // below. A deferred query would read the emptied list.
            List<BusinessStateElement> middleStateElements = stateTrackerElement.States.Where(o => middleStates.Contains(o.Key)).ToList();

            middleStates.Clear();
            if (middleStateElements != null)
            {
                // For each other tracked state, every state before it (Up) or after it (Down) is
                // gathered. Duplicates are harmless because the list is only used for membership
                // tests.
                middleStateElements.ForEach(o =>
                {
                    if (trackDirection == TrackDirection.Up)
                    {
                        middleStates.AddRange(o.GetAllPreviousStates().Keys.ToList());
                    }
                    else
                    {
                        middleStates.AddRange(o.GetAllNextStates().Keys.ToList());
                    }
                });
            }

            // Only states that also lie on the expanded state's side in the walking direction are
            // kept. As elsewhere, ToList finishes before the reassignment, so the lambda reads the
            // gathered list. For example, with X→M→L→E, the form tracked at L and M, and walking
            // up from E to L: states before M are {X}, states before E are {L,M,X}, and the
            // intersection is {X}.
            if (trackDirection == TrackDirection.Up)
            {
                middleStates = expandStateElement.GetAllPreviousStates().Keys.Where(key => middleStates.Contains(key)).ToList();
            }
            else
            {
                middleStates = expandStateElement.GetAllNextStates().Keys.Where(key => middleStates.Contains(key)).ToList();
            }


            // The linked state itself is never a reason to drop a row, since rows must carry its
            // CID to be linked at all.
            middleStates = middleStates.Where(o => o != linkStateKey).ToList();

            
            // A row is kept only when every remaining state's CID is empty. In the example above,
            // rows with an X_CID are dropped.
            linkTrackRecords = trackRecords.Where(o => {
                bool isSameStateTrackRecord = true;
                foreach (string middleState in middleStates)
                {
                    string middleState_CIDField = string.Format("{0}_CID", middleState);
                    if (o[middleState_CIDField] != null && o[middleState_CIDField].ToString().Length > 0)
                    {
                        isSameStateTrackRecord = false;
                        return isSameStateTrackRecord;
                    }
                }
                return isSameStateTrackRecord;
            }).ToList();
            return linkTrackRecords;
        }

        /// <summary>
        /// 填充跨状态迁移图追溯的数据
        /// </summary>
        private static void FillCrossStateProperties(Context ctx, BillTrackData expandBillTrackData , bool isTrackState = true)
        {
            // For every Normal, non-link-copy node, looks for trackers of its form in diagrams it
            // hasn't been traced in yet. Where the other diagram's tracker table has data for the
            // node's CIDs, it attaches new route data flagged for cross-diagram lookup, and
            // FillCrossStateRouteDatas marks the node expandable again.
            if (expandBillTrackData == null || expandBillTrackData.Nodes.Count <= 0)
            {
                return;
            }
            // Link-copy nodes are excluded because they carry no state route data to cross from.
            List<BillNode> expandNodesList = expandBillTrackData.Nodes.Where(o => o.NodeState == NodeState.Normal && !o.IsLinkCopy ).ToList();
            foreach (BillNode billNode in expandNodesList)
            {
                // Moving the node to Track state removes it from this selection on later calls, so
                // each node is checked for other diagrams once.
                billNode.NodeState = NodeState.Track;
                List<StateRouteData> stateRouteDatas = null;
                List<string> stateTrackDiagramKeys = null;
                BusinessInfo businessInfo = GetBusinessInfoByFormKey(ctx, billNode.FormKey);
                // Only routes already resolved in their diagram (flag false) count as tracked;
                // routes still waiting for lookup are ignored.
                stateRouteDatas = billNode.NodeData.Where(o => o.IsCrossStateDiagram == false).ToList();
                stateTrackDiagramKeys = stateRouteDatas.Select(o => o.StateTrackDiagramKey).Distinct().ToList();
                // The tracker list comes back without the diagrams the node was already traced in,
                // so only other diagrams are checked.
                List<BillTrackerElement> billTrackers = GetBillTrackers(businessInfo, stateTrackDiagramKeys, stateRouteDatas ,isTrackState);
                if (billTrackers != null && billTrackers.Count >= 0)
                {
                    FillCrossStateRouteDatas(ctx, billNode, billTrackers, stateRouteDatas, isTrackState);
                }
            }
        }

        /// <summary>
        /// 获取跟踪设置（取与状态路由不相同的）
        /// </summary>
        private static List<BillTrackerElement> GetBillTrackers(BusinessInfo businessInfo,List<string>stateTrackDiagramKeys, List<StateRouteData> stateRouteDatas,bool isTrackState)
        {
            // Returns the form's trackers whose diagram is not among stateTrackDiagramKeys, or
            // null when the form or its tracker list is missing. With isTrackState it also keeps
            // only trackers at a state key one of the routes already has. For example, with
            // trackers D1/S, D2/S and D3/T and a route in D1 at S, the result is D2/S, or D2/S and
            // D3/T when isTrackState is false.
            List<BillTrackerElement> billTrackers = null;
            if (businessInfo!=null)
            {
                billTrackers = businessInfo.GetForm().BillTrackers;
            }
            if (billTrackers == null)
            {
                return billTrackers;
            }
            // Diagram keys are compared with each tracker's StateTrackerID, so the route data's
            // diagram key must use the same identifier.
            billTrackers = billTrackers.Where(billTrackerElement => !stateTrackDiagramKeys.Contains(billTrackerElement.StateTrackerID)).ToList();
            if (isTrackState && billTrackers.Count > 0)
            {
                List<string> stateTrackKeys = stateRouteDatas.Select(o => o.StateKey).Distinct().ToList();
                billTrackers = billTrackers.Where(billTrackerElement => stateTrackKeys.Contains(billTrackerElement.StateKey)).ToList();
            }
            return billTrackers;
        }

        /// <summary>
        /// 在目标单据上，回填跨越迁移图的跟踪数据
        /// </summary>
        private static void FillCrossStateRouteDatas(Context ctx, BillNode billNode, List<BillTrackerElement> billTrackers, List<StateRouteData> stateRouteDatas ,bool isTrackState )
        {
            // For each tracker in another diagram, gathers the CIDs and data details to carry over
            // and asks IsHaveDataRoute whether that diagram's tracker table links them to any
            // other state. Each tracker with data yields one new cross-diagram route, and all of
            // them are added to the node at the end.
            List<StateRouteData> crossStateRouteDataList = null;
            string targetStateKey = "";
            bool isLinkCId = false;
            foreach (var billTracker in billTrackers)
            {
                List<DataDetail> dataDetailList = new List<DataDetail>();
                List<string> linkCIds = new List<string>();
                targetStateKey = "";
                isLinkCId = false;
                //状态跟踪只能去已经追踪过的迁移图中查找数据
                if (isTrackState)
                {
                    // In state mode only routes at the tracker's own state key contribute CIDs and
                    // details, so data moves across diagrams only at matching states.
                    stateRouteDatas.Where(o => o.StateKey == billTracker.StateKey).Select(o => o.DataDetails).ToList().ForEach(dataDetails => {
                        linkCIds.AddRange(dataDetails.ToList().Select(dataDetail => dataDetail.LinkCId).ToList());
                        foreach (DataDetail dataDetail in dataDetails)
                        {
                            dataDetailList.Add(dataDetail);
                        }
                    });
                }
                else
                {
                    // Without state mode, every resolved route of the node contributes, whatever
                    // its state key.
                    stateRouteDatas.Select(o => o.DataDetails).ToList().ForEach(dataDetails => {
                        linkCIds.AddRange(dataDetails.ToList().Select(dataDetail => dataDetail.LinkCId).ToList());
                        foreach (DataDetail dataDetail in dataDetails)
                        {
                            dataDetailList.Add(dataDetail);
                        }
                    });
                }
                //状态迁移图
                StateTrackerElement stateTrackerElement = ConvertHelper.GetStateTracker(ctx, billTracker.StateTrackerID);
                // As in FillTrackByState, a tracker that names a diagram that can no longer be
                // loaded aborts tracking with a KDException.
                if (stateTrackerElement == null)
                {
                    string tipMessage = string.Format(ResManager.LoadKDString("标识为{0}的状态迁移图已经不存在了！", "002002030001837", SubSystemType.BOS),
                        billTracker.StateTrackerID);
                    throw new KDException("FindStateTrackDiagram", tipMessage);
                }
                List<string> linkStates = new List<string>();

                // If the tracker's state isn't in the diagram, linkStates stays empty and
                // IsHaveDataRoute skips the query and reports no data.
                BusinessStateElement expandStateElement = stateTrackerElement.States.FirstOrDefault(o => o.Key == billTracker.StateKey);
                if (expandStateElement != null)
                {
                    switch (billNode.NodeDirection)
                    {
                        case TrackDirection.All:
                            linkStates.AddRange(expandStateElement.GetAllPreviousStates().Values.Select(o => o.Key).ToList());
                            linkStates.AddRange(expandStateElement.GetAllNextStates().Values.Select(o => o.Key).ToList());
                            break;
                        case TrackDirection.Up:
                            linkStates.AddRange(expandStateElement.GetAllPreviousStates().Values.Select(o => o.Key).ToList());
                            break;
                        case TrackDirection.Down:
                            linkStates.AddRange(expandStateElement.GetAllNextStates().Values.Select(o => o.Key).ToList());
                            break;
                        default:
                            break;
                    }
                }
                // This is only a probe: the rows it reads are not kept. FillTrackByState reads
                // them again when the node is expanded.
                isLinkCId = IsHaveDataRoute(ctx, linkCIds, billTracker.StateKey, stateTrackerElement.TableName, linkStates);

                //判断该单据是否有跨迁移图追溯
                if (isLinkCId)
                {
                    crossStateRouteDataList = crossStateRouteDataList == null ? new List<StateRouteData>() : crossStateRouteDataList;
                    // The new route takes the TableId of the node's first resolved route. The
                    // variable is named targetStateKey but holds that table id.
                    targetStateKey = stateRouteDatas.FirstOrDefault().TableId;
                    StateRouteData crossStateRouteData = StateRouteData.Create(targetStateKey, billTracker.StateKey, billTracker.StateTrackerID);
                    // The flag makes FillTrackByStates pick this route up on the node's next
                    // expansion, which reads this diagram's tracker table for the copied CIDs.
                    crossStateRouteData.IsCrossStateDiagram = true;
                    dataDetailList.ForEach(o=> {
                        crossStateRouteData.DataDetails.Add(o);
                    });
                    crossStateRouteDataList.Add(crossStateRouteData);
                }
            }
            // Routes are attached only after all trackers are checked, and CanExpand is reopened
            // only when at least one was found. This is what lets a find-all pass in
            // TrackByStateDiagram continue into other diagrams.
            if (crossStateRouteDataList != null && crossStateRouteDataList.Count > 0)
            {
                crossStateRouteDataList.ForEach(o => {
                    billNode.NodeData.Add(o);
                });
                billNode.CanExpand = true;
            }
        }

        /// <summary>
        /// 查找链路的第二条路线上是否有单据
        /// </summary>
        private static bool IsHaveDataRoute(Context ctx, List<string> linkCIds, string stateKey, string stateTrackerTable, List<string> linkStateKeys)
        {
            // Reports whether the tracker table holds data linking the CIDs to any of the given
            // states. More than one row counts as yes. With a single row, the answer is yes only
            // if one of the linked-state CID columns is not null. No linked states, no rows or a
            // null result mean no.
            bool isLinkCId = false;
            List<DynamicObject> IdDynmaics = null;
            if (linkStateKeys != null && linkStateKeys.Count > 0)
            {
                IdDynmaics = GetTrackerDataByState_CID(ctx, linkCIds, stateKey, stateTrackerTable, linkStateKeys);
            }
            if (IdDynmaics != null)
            {
                //有单据能多个
                if (IdDynmaics.Count > 1)
                {
                    isLinkCId = true;
                }
                else if (IdDynmaics.Count == 1)
                //单据有可能判断不出来，这时候需判断,迁移图中间状态的cid是否有值，有则多个单据
                {
                    // A single row still counts when it carries a CID in any linked state, since
                    // that shows the document moved on to, or came from, that state.
                    DynamicObject dc = IdDynmaics[0];
                    foreach (string linkStateKey in linkStateKeys)
                    {
                        if (dc[string.Format("{0}_CID", linkStateKey)] != null)
                        {
                            isLinkCId = true;
                            break;
                        }
                    }
                }

            }
            return isLinkCId;
        }
        #endregion

        #region 基于关联复制方式获取单据
        /// <summary>
        /// 通过关联复制的逻辑，进行追踪，拿到追踪的单据
        /// </summary>
        private static void TrackLinkCopyBills(Context ctx, BillNode expandNode, BillTrackData expandBillTrackData ,  BillNode  targetNode = null, bool onlyFindDirectLinkBill = true)
        {
            // Dispatches the link-copy lookup by the node's direction. Direction All tracks upward
            // first, then downward, from the same node.
            switch (expandNode.NodeDirection)
            {
                case TrackDirection.All:
                    UpTrackLinkCopyBills(ctx, expandNode, expandBillTrackData, targetNode, onlyFindDirectLinkBill);
                    DownTrackLinkCopyBills(ctx, expandNode, expandBillTrackData, targetNode, onlyFindDirectLinkBill);
                    break;
                case TrackDirection.Up:
                    UpTrackLinkCopyBills(ctx, expandNode, expandBillTrackData, targetNode, onlyFindDirectLinkBill);
                    break;
                case TrackDirection.Down:
                    DownTrackLinkCopyBills(ctx, expandNode, expandBillTrackData, targetNode, onlyFindDirectLinkBill);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 往上追溯关联复制的节点
        /// </summary>
        private static void UpTrackLinkCopyBills(Context ctx, BillNode expandNode, BillTrackData expandBillTrackData, BillNode targetNode = null, bool onlyDirectLinkBill = true, bool calCanExpand = false)
        {
            // Rows are the link records on this node's own form, matched on its link ids. Each row
            // names an upstream table number (FSTABLENAME) and row id (FSID). With a target node,
            // only the target form's tables are searched.
            DynamicObjectCollection collection = GetUpTrackLinkRecords(ctx, expandNode, targetNode != null ? targetNode.FormKey : null);
            if (collection != null && collection.Count() > 0)
            {
                // When calCanExpand is set and the search is not limited to direct links, finding
                // any record only marks the node expandable and returns, without building nodes.
                if (onlyDirectLinkBill == false)
                {
                    if (calCanExpand)
                    {
                        expandNode.CanExpand = true;
                        return;
                    }
                }

                // One upstream node is added per distinct source table number, so rows from two
                // entries of the same upstream form become two nodes.
                List<string> tableNumbers = collection.Select(o => o["FSTABLENAME"].ToString()).Distinct().ToList();
                foreach (string tableNumber in tableNumbers)
                {
                    
                    #region 获取数据行Id
                    List<string> FSIds = null;
                    //找到表的定义信息  KEY--》FSID
                    TableDefine tableDefine = GetTableDefineByTableNumber(ctx, tableNumber);
                    //找到表的元数据
                    BusinessInfo linkDataBusinessInfo = GetBusinessInfoByTableNumber(ctx, tableNumber);
                    // The table definition's EntityKey gives the entity the link rows point at. A
                    // sub-head entity is replaced by the form's first entry.
                    Entity entity = linkDataBusinessInfo.GetEntity(tableDefine.EntityKey);
                    if (entity is SubHeadEntity)
                    {
                        // Entrys[0] assumes the form has at least one entry.
                        entity = linkDataBusinessInfo.Entrys[0];
                    }
                    //找到实体的数据库表
                    string linkTableName = entity.TableName;
                    //通过传入的collection，筛选出FSTABLENAME = linkTableName的数据--》T_Pur_POOrderEntry
                    FSIds = collection.Where(o => o["FSTABLENAME"].ToString() == tableNumber).Select(item => item["FSID"].ToString()).ToList();
                    #endregion

                    // The FSIds are the FSID values of rows whose FSTABLENAME equals this table
                    // number, and they become the new node's link ids for the next upward step.
                    BillNode linkNode = expandBillTrackData.AddNodeLinkCopy(linkDataBusinessInfo.GetForm().Id,
                                                    linkDataBusinessInfo.GetForm().Name[ctx.UserLocale.LCID],
                                                    FSIds,
                                                    tableNumber);

                    //设置是否可查看LinkCopy节点权限
                    linkNode.IsLock = !HasViewPermission(ctx, linkDataBusinessInfo.GetForm().Id);

                    //设置向上-向下追溯关联出口
                    linkNode.TrackUpDownLinkEntry = linkDataBusinessInfo.Entrys.First(o => o.TableName == linkTableName).Key;

                    // The link runs from the upstream node to the expanded node and carries the
                    // expanded node's link ids. Its lock follows the expanded node's form
                    // permission.
                    BillLink link = expandBillTrackData.AddLinkCopy(linkNode, expandNode, expandNode.LinkIds);
                    //设置是否可查看单据关系权限
                    link.IsLock = !HasViewPermission(ctx, expandNode.FormKey);

                    // Cleared inside the loop, so a node with no upstream records keeps its
                    // CanExpand value.
                    expandNode.CanExpand = false;

                    if (onlyDirectLinkBill == false)
                    {
                        // This recursive call continues from the new link node, one level up.
                        UpTrackLinkCopyBills(ctx, linkNode, expandBillTrackData, targetNode, onlyDirectLinkBill, calCanExpand);
                    }
                }
            }
        }

        /// <summary>
        /// 往下追溯关联复制的节点
        /// </summary>
        /// <param name="targetNode">定位的目标节点</param>
        private static void DownTrackLinkCopyBills(Context ctx, BillNode expandNode, BillTrackData expandBillTrackData, BillNode targetNode = null, bool onlyFindDirectLinkBill = true, bool calCanExpand = false)
        {
            // With a target node only its form is searched. Otherwise every form that
            // T_META_CONVERTLOOKUP lists as a conversion target of this node's form is searched.
            List<string> targetFormKeys = GetDownTrackFormKeys(ctx, expandNode, targetNode);
            if (targetFormKeys == null && targetFormKeys.Count()<=0)
            {
                return;
            }

            foreach (string targetFormKey in targetFormKeys)
            {
                string linkTableId = "";
                // linkTableId comes back through the ref as the table name of the target form's
                // link entity, and it is stored on the new node.
                DynamicObjectCollection collection = GetDownTrackLinkRecords(ctx, expandNode, targetFormKey, ref linkTableId);
                if (collection != null && collection.Count() > 0)
                {
                    // Probe mode as for upward tracking: the first target form with records marks
                    // the node expandable and ends the whole method.
                    if (onlyFindDirectLinkBill == false)
                    {
                        if (calCanExpand)
                        {
                            expandNode.CanExpand = true;
                            return;
                        }
                    }

                    List<string> FSIds = null;

                    BusinessInfo linkDataBusinessInfo = GetBusinessInfoByFormKey(ctx, targetFormKey);

                    //Link关系在下游单据中的外键主表中得到
                    Entity entity = linkDataBusinessInfo.GetEntity(linkDataBusinessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault().ParentEntityKey);
                    // The id column is the entry's primary key, or the form's primary key when the
                    // link entity is a head or sub-head. This matches the column
                    // GetDownTrackLinkRecords selected.
                    string linkIDField = entity.EntryPkFieldName;

                    if (entity is HeadEntity || entity is SubHeadEntity)
                    {
                        linkIDField = linkDataBusinessInfo.GetForm().PkFieldName;
                    }
                    //取出找到的下游单据的关联出来的所有的ID
                    FSIds = collection.Select(o => o[linkIDField].ToString()).ToList();
                    //根据下游单据的FormID，创建节点

                    BillNode linkNode = expandBillTrackData.AddNodeLinkCopy(targetFormKey,
                                                    linkDataBusinessInfo.GetForm().Name[ctx.UserLocale.LCID],
                                                    FSIds,
                                                    linkTableId);
                    linkNode.IsLock = !HasViewPermission(ctx, targetFormKey);
                    //设置向上-向下追溯关联出口
                    linkNode.TrackUpDownLinkEntry = entity.Key;

                    // The link runs from the expanded node to the downstream node and carries the
                    // downstream node's link ids. Its lock follows the downstream form's
                    // permission.
                    BillLink link = expandBillTrackData.AddLinkCopy(expandNode, linkNode , linkNode.LinkIds);
                    link.IsLock = !HasViewPermission(ctx, linkNode.FormKey);

                    expandNode.CanExpand = false;
                    if (onlyFindDirectLinkBill == false)
                    {
                        // This recursive call continues from the new link node, one level down.
                        DownTrackLinkCopyBills(ctx, linkNode, expandBillTrackData, targetNode, onlyFindDirectLinkBill, calCanExpand);
                    }
                }
            }
        }
        #region 通用方法
        /// <summary>
        /// 通过FormKey获取业务对象
        /// </summary>
        private static BusinessInfo GetBusinessInfoByFormKey(Context ctx,string formKey)
        {
           // Turns a missing form into a KDException with a localized message, so every caller can
           // use the result without a null check.
           BusinessInfo businessInfo = ConvertHelper.GetBusinessInfo(ctx, formKey);
            if (businessInfo == null)
            {
                string tipMessage = string.Format(ResManager.LoadKDString("标识为{0}的单据已经不存在了！", "002002030001834", SubSystemType.BOS),
                    formKey);
                throw new KDException("FindFormBill", tipMessage);
            }
            return businessInfo;
        }

        /// <summary>
        /// Resolves the entity a node links through: the node's LinkEntry when it names an existing
        /// entity, otherwise the parent entity of the form's first link entity. Returns null when
        /// neither exists.
        /// </summary>
        private static Entity GetLinkEntity(BusinessInfo businessInfo,BillNode expendNode)
        {
            Entity linkEntity = null;
            string link_EntryKey = string.Empty;
            link_EntryKey = expendNode.LinkEntry;
            if (!string.IsNullOrWhiteSpace(link_EntryKey))
            {
                linkEntity = businessInfo.GetEntity(link_EntryKey);
            }
            if (linkEntity != null)
            {
                return linkEntity;
            }
            if (businessInfo.GetForm().LinkSet != null && businessInfo.GetForm().LinkSet.LinkEntitys != null && businessInfo.GetForm().LinkSet.LinkEntitys.Count > 0)
            {
                link_EntryKey = businessInfo.GetForm().LinkSet.LinkEntitys[0].ParentEntityKey;
                linkEntity = businessInfo.GetEntity(link_EntryKey);
            }
            return linkEntity;
        }

        /// <summary>
        /// 判断是否有查看权限
        /// </summary>
        private static bool HasViewPermission(Context ctx, string formKey)
        {
            // Starts at true and returns false only when the form has permission control on and
            // GetPermissionOrg returns no organization for the fixed id string passed to it.
            // Callers set IsLock to the negation, so only that case locks a node or link. Forms
            // without permission control are never locked here.
            bool isLock = true;
            BusinessInfo businessInfo = GetBusinessInfoByFormKey(ctx, formKey);
            if (businessInfo.GetForm().SupportPermissionControl == 1)
            {
                IPermissionService IPS = ServiceHelper.GetService<IPermissionService>();
                BusinessObject businessObj = new BusinessObject();
                businessObj.Id = formKey;
                List<long> orgss = IPS.GetPermissionOrg(ctx, businessObj, "6e44119a58cb4a8e86f6c385e14a17ad");
                if (orgss == null || orgss.Count <= 0)
                {
                    isLock = false;
                }
            }
            return isLock;
        }

        /// <summary>
        /// Returns false when merging source and target would form a cycle: either a link already
        /// runs from target to source, or the target is among the source's earlier nodes, compared
        /// by Id.
        /// </summary>
        private static bool IsMergeNode(BillTrackData billTrackData, BillNode sourceNode, BillNode targetNode)
        {
            bool isMergeNode = true;
            #region 跟踪数据循环关联
            // A target-to-source link plus the new source-to-target link would connect the two
            // nodes in both directions.
            if (billTrackData.GetLinkByNode(targetNode, sourceNode) != null)
            {
                isMergeNode = false;
            }
            #endregion

            #region 跟踪数据来源多次关联
            // If the target is already upstream of the source, a new source-to-target link would
            // close a loop through the earlier nodes.
            if (sourceNode.GetAllPreviousNodes().Values.Any(o => o.Id == targetNode.Id))
            {
                return false;
            }
            #endregion
            return isMergeNode;
        }

        private static List<string> FindLinkCopyFormID(Context ctx, string formKey, int trackDirection)
        {
            string filterSql = "";
            string returnID = "";
            if (trackDirection == TrackDirection.Up)
            {
                returnID = "FSOURCEFORMID";
                filterSql = string.Format("select DISTINCT {0} from {1} where {2} = @FormId", returnID, "T_META_CONVERTLOOKUP", "FTARGETFORMID");
            }
            else
            {
                returnID = "FTARGETFORMID";
                filterSql = string.Format("select DISTINCT {0} from {1} where {2} = @FormId ", returnID, "T_META_CONVERTLOOKUP", "FSOURCEFORMID");
            }

            DynamicObjectCollection collection = DBUtils.ExecuteDynamicObject(ctx, filterSql, null, null, CommandType.Text, new SqlParam("@FormId", DbType.String, formKey));
            if (collection != null)
            {
                return collection.ToList().Select(o => o[returnID].ToString()).ToList();
            }
            return null;
        }
        /// <summary>
        /// Returns the forms to search downward from: only the target node's form when one is
        /// given, otherwise every conversion target of the expanded node's form.
        /// </summary>
        private static List<string> GetDownTrackFormKeys(Context ctx,BillNode expandNode, BillNode  targetNode = null)
        {
            List<string> formKeys = new List<string>();
            if (targetNode != null)
            {
                formKeys.Add(targetNode.FormKey);
            }
            else
            {
                formKeys.AddRange(FindLinkCopyFormID(ctx, expandNode.FormKey, TrackDirection.Down));
            }
            return formKeys;
        }

        /// <summary>
        /// Finds the downstream link rows that point at the expanded node's rows. The filter uses
        /// the expanded node's source table number and its link ids, and the query selects the
        /// target entity's id column from the target form's link table. The target entity's table
        /// name is returned through linkTableId.
        /// </summary>
        private static DynamicObjectCollection GetDownTrackLinkRecords(Context ctx,BillNode expandNode , string targetFormId, ref string linkTableId)
        {
            string tableId = "";
            BusinessInfo sourceDataBusinessInfo = null;
            BusinessInfo targetDataBusinessInfo = null;

            // The source table number is taken from the node's first route data when it is set.
            // Otherwise it is resolved from the link entity and written back, so later lookups for
            // the same node skip the metadata read.
            if (expandNode.NodeData != null && expandNode.NodeData.FirstOrDefault().TableId != null && expandNode.NodeData.FirstOrDefault().TableId.Length > 0)
            {
                tableId = expandNode.NodeData.FirstOrDefault().TableId;
            }
            else
            {
                #region 获取表名
                sourceDataBusinessInfo = GetBusinessInfoByFormKey(ctx, expandNode.FormKey);
                //关联关系是下游单据还是上游单据的出口？
                //下游单据的出口  1.单据的关联关系 2.Convert配置的目标单据出口
                //上游单据的出口  1.单据的关联关系 2.Convert配置的源单据出口
                Entity linkEntity = GetLinkEntity(sourceDataBusinessInfo, expandNode);
                if (linkEntity == null)
                {
                    throw new KDException("###", string.Format(ResManager.LoadKDString("单据“{0}”，关联关系配置没有配置单据体实体", "002002030007750", SubSystemType.BOS), sourceDataBusinessInfo.GetForm().Name));
                }

                //如果是头实体，取第一个单据体
                if (linkEntity is SubHeadEntity)
                {
                    // For a sub-head link entity the first entry stands in, which assumes the form
                    // has at least one entry.
                    linkEntity = sourceDataBusinessInfo.Entrys[0];
                }

                tableId = GetTableNumber(ctx, expandNode.FormKey, linkEntity.Key);
                #endregion
                // Caches the resolved table number on the first route data.
                expandNode.NodeData.FirstOrDefault().TableId = tableId;
            }

            #region 获取字段
            targetDataBusinessInfo = GetBusinessInfoByFormKey(ctx, targetFormId);

            // Only the target form's first link entity is used, both for the link table name and
            // for the entity whose id column is returned.
            string linkTableName = targetDataBusinessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault().TableName;
            Entity tiggerEntity = targetDataBusinessInfo.GetEntity(targetDataBusinessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault().ParentEntityKey);

            if (tiggerEntity is SubHeadEntity)
            {
                tiggerEntity = targetDataBusinessInfo.Entrys[0];
            }
            string targetTableName = tiggerEntity.TableName;
            linkTableId = targetTableName;
            string linkIDField = tiggerEntity.EntryPkFieldName;

            // Head and sub-head entities have no entry key, so the form's primary key column is
            // used instead.
            if (tiggerEntity is HeadEntity || tiggerEntity is SubHeadEntity)
            {
                linkIDField = targetDataBusinessInfo.GetForm().PkFieldName;
            }

            #endregion

            string filterSql = "";
            SqlParam sqlParam = null;
            // The source table number is bound as a parameter. The table and column names come
            // from metadata and are inserted as text.
            SqlParam tableParam = new SqlParam("@FSTABLENAME", DbType.String, tableId);
            string[] linkIdArray = expandNode.LinkIds.Distinct().ToArray();
            // Each distinct link id is converted with Convert.ToInt64, so only integers are
            // written into the SQL, and a non-numeric id throws FormatException.
            string linkIdString = string.Join(",", linkIdArray.Select(id => Convert.ToInt64(id)));
            // Query shape depends on the number of distinct ids: one id uses =, two to nine use an
            // inline IN list, and ten or more join a table parameter. For example, link ids 5, 5
            // and 8 reduce to two ids and give FSID IN(5,8).
            if (linkIdArray.Length == 1)
            {
                filterSql = string.Format("SELECT {0} from {1} WHERE {2}>0 and FSTABLENAME = @FSTABLENAME AND FSID = {3}", linkIDField, linkTableName, linkIDField, linkIdString);
            }
            else if (linkIdArray.Length < 10)
            {
                filterSql = string.Format("SELECT {0} from {1} WHERE {2}>0 and FSTABLENAME = @FSTABLENAME AND FSID IN({3})", linkIDField, linkTableName, linkIDField, linkIdString);
            }
            else
            {
                // The cardinality helper builds a table source over the @FSID parameter, which is
                // bound as an Int64 array. The rows are joined on its FID column, so large id sets
                // are not written inline.
                string linkString = StringUtils.GetSqlWithCardinality(linkIdArray.Distinct().Count(), "@FSID");
                filterSql = string.Format("SELECT a.{0} from {1} a INNER JOIN " + linkString + " t1 ON (a.FSID = t1.FID) WHERE a.{2} > 0 and a.FSTABLENAME = @FSTABLENAME", linkIDField, linkTableName, linkIDField);
                sqlParam = new SqlParam("@FSID", DbType.Int64, linkIdArray);
            }
            DynamicObjectCollection collection = null;
            if (sqlParam == null)
            {

                collection = DBUtils.ExecuteDynamicObject(ctx, filterSql, null, null, CommandType.Text, tableParam);
            }
            else
            {
                collection = DBUtils.ExecuteDynamicObject(ctx, filterSql, null, null, CommandType.Text, tableParam, sqlParam);
            }
            return collection;
        }

        /// <summary>
        /// Reads the expanded node's own link table, selecting the upstream table number, bill id
        /// and row id for each link row whose entry key is in the node's link ids. The search is
        /// limited to the target form's tables when srcFormId is given.
        /// </summary>
        private static DynamicObjectCollection GetUpTrackLinkRecords(Context ctx, BillNode expandNode, string srcFormId)
        {
            DynamicObjectCollection collection = null;
            BusinessInfo businessInfo = null;
            //源单据的业务对象Entity
            businessInfo = GetBusinessInfoByFormKey(ctx, expandNode.FormKey);
            //源单据的关联关系
            LinkEntity linkEntity = businessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault();
            //往上追查，entryKey定位的出口不匹配，则跳过这个表的查询
            if (linkEntity == null || !StringUtils.EqualsIgnoreCase(expandNode.LinkEntry, linkEntity.ParentEntityKey))
            {
                return collection;
            }
            // The link table and the parent entity both come from the form's first link entity,
            // which the check above has already confirmed.
            string tableName = linkEntity.TableName;
            //源单据的关联关系的业务对象
            Entity entity = businessInfo.GetEntity(linkEntity.ParentEntityKey);
            List<string> sourceTableNumbers = new List<string>();
            // Without a source form, sourceTableNumbers stays empty and no source table filter
            // is applied. A target form limits the results to the tables of that form's entries.
            if (!string.IsNullOrEmpty(srcFormId))
            {


                //转换配置（信息部分）配置的单据
                BusinessInfo srcBusinessInfo = GetBusinessInfoByFormKey(ctx, srcFormId);
                //加入当前单据的所有业务对象表名
                string entityTableNumber;
                foreach (Entity entrity in srcBusinessInfo.Entrys)
                {
                    entityTableNumber = GetTableNumber(ctx, srcFormId, entrity.Key);
                    if (!string.IsNullOrWhiteSpace(entityTableNumber))
                    {
                        sourceTableNumbers.Add(entityTableNumber);
                    }
                }
                if (sourceTableNumbers.Count == 0)
                {
                    return null;
                }
            }

            // Table numbers are quoted into an IN list, so numbers T1 and T2 give FSTABLENAME IN
            // ('T1','T2'). Without a target form, only rows with any table number are read.
            string tableFilter = sourceTableNumbers.Count > 0 ? string.Format("FSTABLENAME IN ('{0}')", string.Join("','", sourceTableNumbers)) : "FSTABLENAME IS NOT NULL";
            string linkIDField = entity.EntryPkFieldName;
            string filterSql = string.Empty;
            SqlParam sqlParam = null;
            // Link ids are deduplicated and converted to Int64 exactly as in the downward query.
            string[] linkIdArray = expandNode.LinkIds.Distinct().ToArray();
            string linkIdString = string.Join(",", linkIdArray.Select(id => Convert.ToInt64(id)));
            // The same one / under ten / ten or more split as downward. Here the ids match the
            // link entity's entry key column, not FSID.
            if (linkIdArray.Length == 1)
            {
                filterSql = string.Format("SELECT FSTABLENAME, FSBILLID, FSID from {0} WHERE {1} and  {2}  = {3}", tableName, tableFilter, linkIDField, linkIdString);
            }
            else if (linkIdArray.Length < 10)
            {
                filterSql = string.Format("SELECT FSTABLENAME, FSBILLID, FSID from {0} WHERE {1} and  {2} IN({3})", tableName, tableFilter, linkIDField, linkIdString);
            }
            else
            {
                // The table parameter is @FTID, bound as an Int64 array and joined on FID against
                // the entry key column.
                string linkString = StringUtils.GetSqlWithCardinality(linkIdArray.Distinct().Count(), "@FTID");
                filterSql = string.Format("SELECT a.FSTABLENAME, a.FSBILLID, a.FSID from {0} a INNER JOIN " + linkString + " t1 on a.{2} = t1.FID WHERE a.{1}", tableName, tableFilter, linkIDField);
                sqlParam = new SqlParam("@FTID", DbType.Int64, linkIdArray);
            }
            if (sqlParam == null)
            {
                collection = DBUtils.ExecuteDynamicObject(ctx, filterSql);
            }
            else
            {
                collection = DBUtils.ExecuteDynamicObject(ctx, filterSql, null, null, CommandType.Text, sqlParam);
            }
            return collection;
        }

        /// <summary>
        /// 通过表名查询表的业务对象
        /// </summary>
        private static TableDefine GetTableDefineByTableNumber(Context ctx, string tableNumber)
        {
            // The cache is a static field that is never reset and is accessed under a lock. The
            // null check only guards re-creation.
            TableDefine return_tableDefine = null;
            lock (TableNumberDefineLock)
            {
                if (TableNumberDefine == null)
                {
                    TableNumberDefine = new Dictionary<string, TableDefine>();
                }

                // Only a non-null cached value is returned. A load that returns null is stored but
                // loaded again on the next call.
                if (TableNumberDefine.ContainsKey(tableNumber) && TableNumberDefine[tableNumber] != null)
                {
                    return_tableDefine = TableNumberDefine[tableNumber];
                }
                else
                {
                    BusinessFlowMetadataService bfms = new BusinessFlowMetadataService();
                    return_tableDefine = bfms.LoadTableDefine(ctx, tableNumber);
                    TableNumberDefine[tableNumber] = return_tableDefine;
                }
            }
            return return_tableDefine;
        }

        /// <summary>
        /// 通过表名查询表所属的单据的业务对象
        /// </summary>
        private static BusinessInfo GetBusinessInfoByTableNumber(Context ctx, string tableNumber)
        {
            // Resolves the table number through the cached table definition and loads that
            // definition's form. It throws through GetBusinessInfoByFormKey when the form is
            // missing.
            string formId = "";
            TableDefine tableDefine = GetTableDefineByTableNumber(ctx, tableNumber);
            formId = tableDefine.FormId;

            BusinessInfo linkDataBusinessInfo = GetBusinessInfoByFormKey(ctx, formId);
            return linkDataBusinessInfo;
        }

        /// <summary>
        /// Returns the table number for a form entity from the business flow metadata, or an empty
        /// string when no definition exists. Callers treat the empty string as no table.
        /// </summary>
        private static string GetTableNumber(Context ctx, string formId, string entityKey)
        {
            BusinessFlowMetadataReader tableDefineReader = new BusinessFlowMetadataReader(ctx);
            TableDefine tableDefine = tableDefineReader.GetTableDefine(formId, entityKey);
            if (tableDefine != null)
            {
                return tableDefine.TableNumber;
            }
            return string.Empty;
        }
        #endregion

        #endregion

        /// <summary>
        /// Prepares a starting node for state-diagram tracking. It sets the title and closes forms
        /// that can't be traced. Only an Init, non-link-copy node with link ids whose first route
        /// lacks a diagram or state key has its route data rebuilt: one route per tracker on the
        /// form, each holding one detail per link id.
        /// </summary>
        public static void BuildTrackNode(Context ctx, BillNode currentNode, BusinessInfo businessInfo)
        {
            bool isNeedCalculate = false;
            //设置单据节点name
            if (string.IsNullOrWhiteSpace(currentNode.Title))
            {
                currentNode.Title = businessInfo.GetForm().Name[ctx.UserLocale.LCID];
            }
            if (businessInfo.GetForm().LinkSet == null || businessInfo.GetForm().LinkSet.LinkEntitys == null || businessInfo.GetForm().LinkSet.LinkEntitys.Count <= 0)
            {
                currentNode.CanExpand = false;
                return;
            }
            if (businessInfo.GetForm().BillTrackers == null || businessInfo.GetForm().BillTrackers.Count <= 0)
            {
                currentNode.CanExpand = false;
                return;
            }

            // NodeData.FirstOrDefault() is dereferenced without a null check, so a node that meets
            // these conditions must already hold at least one route data.
            if (currentNode.NodeState == NodeState.Init && !currentNode.IsLinkCopy && currentNode.LinkIds != null && currentNode.LinkIds.Count>=1)
            {
                if (!currentNode.NodeData.FirstOrDefault().IsCrossStateDiagram)
                {
                    if (string.IsNullOrWhiteSpace(currentNode.NodeData.FirstOrDefault().StateTrackDiagramKey) || string.IsNullOrWhiteSpace(currentNode.NodeData.FirstOrDefault().StateKey))
                    {
                        isNeedCalculate = true;
                    }
                }
            }
            if (!isNeedCalculate)
            {
                return;
            }
            // The link ids are copied into a separate list before NodeData is cleared below, and
            // that copy feeds the new details.
            List<string> linkIds = new List<string>();
            linkIds.AddRange(currentNode.LinkIds);

            #region 设置节点可展开
            // The node is reset to Init and reopened, so the next TrackByStateDiagram pass expands
            // it.
            currentNode.NodeState = NodeState.Init;
            currentNode.CanExpand = true;
            #endregion

            #region 清除里面可能包含的重复追溯的数据
            currentNode.NodeData.Clear();
            #endregion

            // The tracker table id comes from the parent entity of the form's first link entity,
            // the same entity used for link-copy tracking.
            string target_EntryKey = businessInfo.GetForm().LinkSet.LinkEntitys.FirstOrDefault().ParentEntityKey;
            Entity linkEntiry = businessInfo.GetEntity(target_EntryKey);
            // Every route and detail below uses this one table id, whichever tracker it belongs
            // to.
            int tableNumber =   ConvertHelper.GetTrackerTableId(ctx, linkEntiry.TableName, businessInfo.GetForm().Id);
            businessInfo.GetForm().BillTrackers.ForEach(o => {
                StateRouteData stateRouteData = currentNode.AddStateRouteData(tableNumber.ToString(), o.StateKey, o.StateTrackerID);
                linkIds.ForEach(linkId => {
                    // Each detail has amount 0 and a CID made of table id and link id. For
                    // example, table 12 and link id 1001 give CID 12,1001.
                    stateRouteData.AddDetail(linkId.ToString(), 0 , string.Format("{0},{1}",tableNumber.ToString(), linkId.ToString()));
                });
            });
        }

        /// <summary>
        /// Link-copy nodes need only a title here. Their expandability comes from the link-copy
        /// lookups, not from form trackers.
        /// </summary>
        public static void BuildLinkCopyNode(Context ctx , BillNode currentNode, BusinessInfo businessInfo)
        {
            //设置单据节点name
            if (string.IsNullOrWhiteSpace(currentNode.Title))
            {
                currentNode.Title = businessInfo.GetForm().Name[ctx.UserLocale.LCID];
            }
        }

        /// <summary>
        /// Creates a Track set up for link-copy lookup. It is directed (IsUpDownTrack) for any
        /// direction other than All and aims at targetNode, which may be null.
        /// </summary>
        public static Track CreateLinkTrack(Context ctx,BillNode trackNode,BillNode targetNode)
        {
            Track track = new Track(ctx);
            track.FindByStateDiagram = false;
            if (trackNode.NodeDirection != TrackDirection.All)
            {
                track.IsUpDownTrack = true;
            }
            else
            {
                track.IsUpDownTrack = false;
            }
            track.TargetBill = targetNode;
            return track;
        }

        /// <summary>
        /// 给逻辑追溯动态对象集合中的节点添加父节点，保证树的正确性
        /// </summary>
        public static void BuildBillNodeParent(DynamicObject[] expandNodes)
        {
            // A null or empty array is left untouched.
            if (expandNodes == null || expandNodes.Count() <= 0)
            {
                return;
            }
            BillTrackData billTrackData = null;
            // The first node that has a parent supplies the graph. Its parent is cast to
            // BillTrackData, so it must be one.
            DynamicObject nodeWithParent = expandNodes.ToList().FirstOrDefault(o => o.Parent != null);
            if (nodeWithParent != null)
            {
                billTrackData = (BillTrackData)nodeWithParent.Parent;
            }
            expandNodes.ToList().ForEach(o =>
            {
                if (o.Parent == null)
                {
                    // A new graph is created only when no node in the batch has a parent, and then
                    // only on the first parentless node. All parentless nodes in the call go into
                    // that one graph.
                    billTrackData = billTrackData == null ? BillTrackData.Create() : billTrackData;
                    billTrackData.Nodes.Add((BillNode)o);
                }
            });
        }
    }
}
