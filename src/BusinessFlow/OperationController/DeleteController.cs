/*
 * Delete-operation controller that builds real write-back rows from a rule's history rows. New
 * rows yield nothing. Edited rows yield nothing when WT is Cancel; otherwise each history row
 * yields a negated clone, with MaxVal set to the original value. Deleted rows in Cancel state get
 * unchanged clones of their history rows. Other deleted rows get negated clones only when no
 * current source rows remain, and nothing otherwise.
 */
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow.Constants;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    /// <summary>
    /// 删除控制器.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class DeleteController<T> : WriteBackOperationController<T>
        where T : IDbIdentifier<T>
    {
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
                // A cancelled rule produces no real rows when edited.
                return;
            }

            //计算历史回写记录的真实回写行.
            foreach (WSRow<T> row in writebackrow.HistorySourceRows)
            {
                // Cloning leaves the history row itself untouched, and a Val of 8 becomes MaxVal 8
                // and Val -8 on the clone.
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
            //如果历史回写状态是已关闭，当前回写状态是已关闭，则一条真实回写行；否则，一此多转时，只有当前的源单行.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                // Cancelled rows are copied with their values unchanged.
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    // Unlike the edit case, a cancelled rule still contributes rows here, and the
                    // history values stay as they were.
                    WSRow<T> wsrow = row.Clone();
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
            else if (writebackrow.CurrSourceRows.Count == 0)
            {
                //计算删除回写行的真实回写行.
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    // No current source rows means the whole earlier write-back is reversed, so
                    // each history row is added with its value negated.
                    WSRow<T> wsrow = row.Clone();
                    wsrow.MaxVal = row.Val;
                    wsrow.Val = -1 * row.Val;
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
        }
    }
}
