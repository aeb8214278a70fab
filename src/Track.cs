/*
 * Runs a bill tracking operation over a set of expanded bill nodes, searching either by the state
 * flow diagram or by link-copy records, and returns each node's parent as the operation result.
 * ExecuteTrack first links nodes to their parents. It then takes either a transactional path,
 * where ExecuteOperatinTransaction picks the search method, or a direct link-copy search. The
 * boolean properties and TargetBill must be set before the operation runs, because they decide
 * both the path and the search mode.
 */
using Kingdee.BOS.App.Core.Convertible;
using Kingdee.BOS.BusinessEntity.BillTrack;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    public class Track : AbstractTrack
    {
        /// <summary>
        /// 是否采用状态流转图查找
        /// 对用户来说扩展时，反查源单只能通过状态流转图的方式查找源单
        /// </summary>
        public bool FindByStateDiagram { get; set; }

        /// <summary>
        /// 状态相同情况下，是否可以跨越查找源单(若是采用状态流转图方式则无效)
        /// 主要用于背书式设计，例如销售订单 - 销售出库 - 收料通知单
        /// 销售订单的状态流转图不需要画收料通知单，只需要画销售出库与收料通知的跨越关系即可
        /// </summary>
        public bool IsCrossSameState { get; set; }

        /// <summary>
        /// 状态相同情况下，是否追溯到最终源单
        /// 例如销售出库单 可以生成多次收料通知
        /// 当重新外展或双击下查时，需要展示出所有的收料通知单
        /// </summary>
        public bool IsFindAll { get; set; }

        /// <summary>
        /// 状态流转图情况下是否采用上下游的方式查找(追查下推关系)
        /// 上下游查找分为上游N步查找和下游N步查找
        /// </summary>
        public bool IsUpDownTrack { get; set; }

        /// <summary>
        /// 只查找直接下推关系，对双击下查时有效
        /// </summary>
        public bool OnlyDirectLinkBill { get; set; }

        /// <summary>
        /// 跳过追溯表单(对上游时有效)
        /// </summary>
        public BillNode TargetBill { get; set; }

        #region Public Method
        public Track(Context ctx) : base(ctx)
        {
        }

        #endregion //Public Method

        #region Function

        /// <summary>
        /// The transactional path is taken when tracking by state diagram, or when a target bill is
        /// set together with up/down tracking; every other combination returns false.
        /// </summary>
        private bool SupportPlugin()
        {
            bool result = false;
            if (this.FindByStateDiagram)
            {
                result = true;
            }

            if (this.TargetBill != null && this.IsUpDownTrack)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        ///  事务型操作处理
        /// </summary>
        /// <param name="expandNodes"></param>
        protected override void ExecuteOperatinTransaction(DynamicObject[] expandNodes)
        {
            // State-diagram tracking uses IsFindAll and IsCrossSameState, while the link-copy
            // search uses TargetBill and OnlyDirectLinkBill instead.
            if (this.FindByStateDiagram)
            {
                TrackHelper.TrackByStateDiagram(base.Context, expandNodes, this.IsFindAll, this.IsCrossSameState);
            }
            else
            {
                TrackHelper.TrackByLinkCopy(base.Context, expandNodes, this.TargetBill, this.OnlyDirectLinkBill);
            }          
        }

        protected override void ExecuteTrack(DynamicObject[] expandNodes)
        {
            // 父节点指向
            TrackHelper.BuildBillNodeParent(expandNodes);

            // 当追查对象进行操作时可以参与插件上下文, 使用事务操作进行追查, 但不能使用多线程数据库连接
            if (this.SupportPlugin())
            {
                this.CallOperatinTransaction(expandNodes);
            }
            else
            {
                // On this path every node is marked expandable before searching; the transactional
                // path leaves CanExpand as it is.
                foreach (DynamicObject item in expandNodes)
                    ((BillNode)item).CanExpand = true;
                TrackHelper.TrackByLinkCopy(base.Context, expandNodes, this.TargetBill, this.OnlyDirectLinkBill);
            }
         
            if (this.OperationResult.IsSuccess)
            {
                TrackOperationResult result = this.OperationResult as TrackOperationResult;
                // A result already filled in by the search is kept. Otherwise the result holds
                // each node's parent in the same order as expandNodes, so position i matches node
                // i.
                if (result.DataObject == null)
                {
                    result.DataObject = new DynamicObject[expandNodes.Count()];
                    for (int i = 0; i < expandNodes.Count(); i++)
                    {
                        result.DataObject[i] = (DynamicObject)((DataEntityBase)expandNodes[i]).Parent;
                    }
                }
            }
        }
        #endregion //Function
    }
}
