/*
 * Cancel-operation controller that turns a rule's historical source rows into real write-back
 * rows. The write-back check allows a rule only when it has history rows, and new rows produce
 * nothing. An edited or deleted row whose WT is not Cancel becomes a negated copy of each history
 * row, with MaxVal holding the original value. A deleted row in Cancel state gets unchanged copies
 * of its history rows instead, and a deleted row that still has current source rows gets none.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow.Constants;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    /// <summary>
    /// 关闭传导操作控制器.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class CancelController<T> : WriteBackOperationController<T>
        where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 校验当前回写规则的回写行是否可以回写.
        /// </summary>
        /// <param name="row">回写规则的回写行.</param>
        public override void CheckCanWriteBack(WRule<T> row)
        {
            // Starting from false keeps a rule with no source rows at all blocked. The net effect
            // is that only a non-empty history list allows write-back: 3 current and 0 history
            // rows gives false, and 0 current and 2 history rows gives true.
            row.CanWriteBack = false;
            //当原单历史源单行、当前源单行都没有时，则不能操作.
            if (!(row.CurrSourceRows.Count == 0 && row.HistorySourceRows.Count == 0))
            {
                //当原单历史源单行为空时，则不能操作.
                if (row.HistorySourceRows.Count == 0)
                {
                    row.CanWriteBack = false;
                }
                //当原单历史源单行不为空时，则可以操作.
                else
                {
                    row.CanWriteBack = true;
                }
            }
        }

        /// <summary>
        /// 计算新建回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcNewWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //新建操作，真实回写行为空.
        }

        /// <summary>
        /// 计算编辑回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcEditWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //如果历史回写状态是已关闭，当前回写状态是已关闭，则没有真实回写行.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                return;
            }

            //计算历史回写记录的真实回写行.
            foreach (WSRow<T> row in writebackrow.HistorySourceRows)
            {
                // A history row with Val 5 becomes a clone with MaxVal 5 and Val -5, which
                // reverses what that row wrote back.
                WSRow<T> wsrow = row.Clone();
                //回写量证明需要的系统参数，进行关联拆分时，是有用的.采用源单行的剩余量减去本次回写量，是回写量往负方向走.
                wsrow.MaxVal = row.Val;
                //计算方式是，负数的当前回写量，即当前回写量×（-1）.
                wsrow.Val = -1 * row.Val;
                writebackrow.RealSourceRows.Add(wsrow);
            }
        }

        /// <summary>
        /// 计算删除回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcDeleteWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //如果是关闭状态，没有当前的源单行.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    WSRow<T> wsrow = row.Clone();
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
            //当源单行为空时，则认为该回写行是因为修改而删除，则根据原单源单行记录，生成一行负数的原单源单行.
            else if (writebackrow.CurrSourceRows.Count == 0)
            {
                //计算删除回写行的真实回写行.
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    WSRow<T> wsrow = row.Clone();
                    wsrow.MaxVal = row.Val;
                    wsrow.Val = -1 * row.Val;
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
        }
    }
}
