/*
 * Unaudit controller that reverses or neutralises audit write-backs. For new rows it clones each
 * current source row with Val set to 0 and records the clone in both the real rows and SRs. Edited
 * rows copy their history rows unchanged when WT is Cancel and negate them otherwise. Deleted rows
 * yield nothing in Cancel state, and negated history copies only when no current source rows
 * remain. A private predicate accepts rules whose current or historical operation is Audit,
 * ignoring case.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow.Constants;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    /// <summary>
    /// 反审核控制器.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class UnAuditController<T> : WriteBackOperationController<T>
        where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 回写行是否为“我”.
        /// </summary>
        /// <param name="row">回写行.</param>
        /// <returns>
        /// <c>true</c> 如果回写行是“我”，则为<c>true</c>；否则为<c>false</c>.
        /// </returns>
        private bool WriteBackRowIsMe(WRule<T> row)
        {
            //UnAuditController类，只回写以下回写行:a.操作为审核的回写行.
            return StringUtils.EqualsIgnoreCase(row.HOp, "Audit") || StringUtils.EqualsIgnoreCase(row.Op, "Audit");
        }

        /// <summary>
        /// 计算新建回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcNewWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //如果历史回写状态是已关闭，则没有真实回写行.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                // A cancelled rule contributes no rows, so both RealSourceRows and SRs stay
                // unchanged.
                return;
            }
            //计算新建审核单的真实回写行.新建时，来自当前的源单行.只能取出审核记录，将其源单量改为0.
            foreach (WSRow<T> row in writebackrow.CurrSourceRows)
            {
                // Each current row is cloned with Val 0, so a row that would write back 6 is
                // recorded but writes back nothing; the same clone goes into both RealSourceRows
                // and SRs.
                WSRow<T> wsrow = row.Clone();
                wsrow.Val = 0;
                writebackrow.RealSourceRows.Add(wsrow);
                writebackrow.SRs.Add(wsrow);
            }
        }

        /// <summary>
        /// 计算编辑回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcEditWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //计算编辑回写行的真实回写行.因为是被修改的，所以，其实创建的真实回写行对应在历史回写记录上.
            //如果历史回写状态是已关闭，则原样复制历史回写记录；否则，生成负数的历史回写记录.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    WSRow<T> wsrow = row.Clone();
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
            else
            {
                //计算修改审核单的真实回写行.
                foreach (WSRow<T> row in writebackrow.HistorySourceRows)
                {
                    // As a reversal example, a history Val of 4 gives MaxVal 4 and Val -4.
                    WSRow<T> wsrow = row.Clone();
                    wsrow.MaxVal = row.Val;
                    wsrow.Val = -1 * row.Val;
                    writebackrow.RealSourceRows.Add(wsrow);
                }
            }
        }

        /// <summary>
        /// 计算删除回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcDeleteWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            //如果是关闭状态，则没有真实回写行.
            if (writebackrow.WT == (int)WriteBackStatus.Cancel)
            {
                return;
            }

            //只要删除回写行没有当前源单行，说明就是源单修改删除的审核记录，则根据历史源单行生成负数的记录.
            if (writebackrow.CurrSourceRows.Count == 0)
            {
                // When current source rows are present, nothing is added for the deleted row.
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
