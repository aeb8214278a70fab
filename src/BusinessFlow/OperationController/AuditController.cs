/*
 * Audit-time write-back controller that keeps the base handling of new write-back rows. It then
 * marks a rule as able to write back when the rule runs by audit status or its operation is audit.
 * It also carries a private check that accepts rules whose operation is blank, Audit or Save,
 * compared ignoring case.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow.Constants;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    /// <summary>
    /// 审核
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class AuditController<T> : WriteBackOperationController<T>
        where T : IDbIdentifier<T>
    {
        /// <summary>
        /// 计算新建回写行的真实回写行.
        /// </summary>
        /// <param name="writebackrow">回写规则的回写行.</param>
        protected override void CalcNewWriteBackRowRealAmount(WRule<T> writebackrow)
        {
            // The base calculation of the real rows comes first, and the rule status is set only
            // after it.
            base.CalcNewWriteBackRowRealAmount(writebackrow);

            //如果是审核操作，对规则的传导状态进行赋值，赋值为可传导.
            if (writebackrow.RunByAuditStatus || StringUtils.EqualsIgnoreCase(writebackrow.Op, OperationConstants.AUDIT))
            {
                writebackrow.RuleStatus = (int)RuleStatus.CAN_WRITE_BACK;
            }
        }

        /// <summary>
        /// 回写行是否为“我”.
        /// </summary>
        /// <param name="row">回写行.</param>
        /// <returns>
        /// <c>true</c> 如果回写行是“我”，则为<c>true</c>；否则为<c>false</c>.
        /// </returns>
        private bool WriteBackRowIsMe(WRule<T> row)
        {
            //AuditController类，只回写以下回写行:a.操作为审核或保存的回写行；b.操作为空的回写行(兼容老数据).
            return string.IsNullOrWhiteSpace(row.Op) || StringUtils.EqualsIgnoreCase(row.Op, "Audit") || StringUtils.EqualsIgnoreCase(row.Op, "Save");
        }
    }
}
