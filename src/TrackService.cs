/*
 * Expands one node of a bill-tracking tree, or finds link-query and copy targets from it, and
 * returns an operation result. Each entry point casts the node to BillNode, takes BusinessInfo
 * from the node's FormKey when none is passed, and has TrackHelper build the node. If the form
 * defines the requested operation and its number is one that method accepts, a Track object is
 * configured and executed on the node. Otherwise TrackHelper searches directly, and
 * GetTrackOperationResult wraps the node's parent as the result.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.BusinessEntity.BillTrack;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Track服务
    /// </summary>
    public class TrackService : OperationService, ITrackService
    {
        /// <summary>
        /// 追溯树展开接口
        /// </summary>
        /// <param name="expandNode">待展开节点</param>
        /// <param name="operationNumber">操作号：追溯树正向，追溯树反向</param>
        /// <param name="info">元数据分析</param>
        /// <param name="isFindAll">是否查找所有节点</param>
        public virtual IOperationResult Track(Context ctx, DynamicObject expandNode, string operationNumber, BusinessInfo info = null, bool isFindAll = false, bool isCrossSameState = true)
        {
            IOperationResult iOperationResult = null;
            // A null node returns null without building or searching anything.
            if (expandNode == null)
            {
                return iOperationResult;
            }
            // The node must be a BillNode; any other DynamicObject makes this cast throw.
            BillNode jointNode = (BillNode)expandNode;
            if (info == null)
            {
                // Without caller-supplied info, the business info is taken from the node's
                // FormKey.
                info = ConvertHelper.GetBusinessInfo(ctx, jointNode.FormKey);
            }
            // The node is built before the operation is looked up, so both paths below work on the
            // prepared node.
            TrackHelper.BuildTrackNode(ctx, jointNode, info);
            FormOperation operation = info.GetForm().GetOperation(operationNumber);
            // The operation path runs only when the form defines the operation and its number is
            // exactly "Track". Any other number, or a form without that operation, goes to the
            // state-diagram search.
            if (operation != null && operationNumber == "Track")//有操作时，继续走操作逻辑
            {
                Track track = new Track(ctx);
                track.IsCrossSameState = isCrossSameState;
                // This path always searches by state diagram, while find-all and cross-same-state
                // come from the caller.
                track.FindByStateDiagram = true;//追溯扩展
                track.IsFindAll = isFindAll;
                track.Initialize(info, operationNumber, null);
                // The operation runs on a one-element array holding the node being expanded.
                iOperationResult = track.Excute(new DynamicObject[] { expandNode });
            }
            else
            {
                // The state-diagram search gets the same flags, then a success result is built
                // from the node's parent.
                TrackHelper.TrackByStateDiagram(ctx, new DynamicObject[] { expandNode },isFindAll,isCrossSameState);
                iOperationResult = GetTrackOperationResult(expandNode);
            }
            return iOperationResult;
        }

        /// <summary>
        /// 联查、复制接口 -- 为了和原有功能不冲突，新增接口
        /// </summary>
        /// <param name="expandNode"></param>
        /// <param name="info"></param>
        /// <param name="operationNumber"></param>
        public virtual IOperationResult TrackLinkCopy(Context ctx, DynamicObject expandNode, DynamicObject targetNode, string operationNumber, BusinessInfo info = null)
        {
            IOperationResult iOperationResult = null;
            if (expandNode == null)
            {
                return iOperationResult;
            }
            BillNode jointNode = (BillNode)expandNode;
            // The node is marked expandable before it is built for link query or copy.
            jointNode.CanExpand = true;
            if (info == null)
            {
                info = ConvertHelper.GetBusinessInfo(ctx, jointNode.FormKey);
            }
            TrackHelper.BuildLinkCopyNode(ctx, jointNode, info);
            FormOperation operation = info.GetForm().GetOperation(operationNumber);
            // Only the LinkQuery and Copy operation numbers, when defined on the form, take the
            // operation path; any other number uses TrackHelper's link-copy search.
            if (operation != null && (operationNumber == FormOperationEnum.LinkQuery.ToString() || operationNumber == FormOperationEnum.Copy.ToString())) //有操作时，继续走操作逻辑
            {
                // This overload passes the target node and always limits the search to directly
                // linked bills.
                Track track = TrackHelper.CreateLinkTrack(ctx, jointNode, (BillNode)targetNode);
                track.OnlyDirectLinkBill = true;//单据联查类型的联查，直接下游
                track.Initialize(info, operationNumber, null);
                iOperationResult = track.Excute(new DynamicObject[] { expandNode });
            }
            else
            {
                // The direct search also receives the target node and true, so only directly
                // linked bills are found.
                TrackHelper.TrackByLinkCopy(ctx, new DynamicObject[] { expandNode }, (BillNode)targetNode, true);//联查复制，直接下游
                iOperationResult = GetTrackOperationResult(expandNode);
            }

            return iOperationResult;
        }

        /// <summary>
        /// 联查接口 -- 为了和原有功能不冲突，新增接口
        /// </summary>
        /// <param name="expandNode"></param>
        /// <param name="info"></param>
        /// <param name="operationNumber"></param>
        /// <param name="onlyDirectLinkBill">是否直接单据联查，支持不同上下游单据类型的联查</param>
        /// <returns></returns>
        public virtual IOperationResult TrackLinkCopy(Context ctx, DynamicObject expandNode, string operationNumber, BusinessInfo info = null, bool onlyDirectLinkBill = true)
        {
            IOperationResult iOperationResult = null;
            if (expandNode == null)
            {
                return iOperationResult;
            }
            BillNode jointNode = (BillNode)expandNode;
            jointNode.CanExpand = true;
            if (info == null)
            {
                info = ConvertHelper.GetBusinessInfo(ctx, jointNode.FormKey);
            }
            TrackHelper.BuildLinkCopyNode(ctx, jointNode, info);
            FormOperation operation = info.GetForm().GetOperation(operationNumber);
            if (operation != null && (operationNumber == FormOperationEnum.LinkQuery.ToString() || operationNumber == FormOperationEnum.Copy.ToString())) //有操作时，继续走操作逻辑
            {
                // Without a target node, the link track is created with null, and the caller
                // decides whether only directly linked bills count, true by default.
                Track track = TrackHelper.CreateLinkTrack(ctx, jointNode, null);
                track.OnlyDirectLinkBill = onlyDirectLinkBill;//单据联查类型的联查，直接下游
                track.Initialize(info, operationNumber, null);
                iOperationResult = track.Excute(new DynamicObject[] { expandNode });
            }
            else
            {
                // Same direct search as above, with no target node and the caller's direct-link
                // flag.
                TrackHelper.TrackByLinkCopy(ctx, new DynamicObject[] { expandNode },null, onlyDirectLinkBill);//联查复制
                iOperationResult = GetTrackOperationResult(expandNode);
            }

            return iOperationResult;
        }

        private IOperationResult GetTrackOperationResult(DynamicObject expandNode)
        {
            IOperationResult iOperationResult = null;
            // The result is always marked successful. When it has no DataObject and the node has a
            // parent, that parent becomes its single data object; otherwise DataObject is left as
            // constructed.
            iOperationResult = new TrackOperationResult();
            iOperationResult.IsSuccess = true;
            TrackOperationResult result = (TrackOperationResult)iOperationResult;

            if ((result.DataObject == null) && (expandNode.Parent != null))
            {
                result.DataObject = new DynamicObject[1];
                result.DataObject[0] = (DynamicObject)expandNode.Parent;
            }

            return iOperationResult;
        }
    }
}
