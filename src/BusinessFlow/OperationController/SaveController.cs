/*
 * Save-operation controller that takes all write-back handling from its base. It adds only a
 * private predicate that accepts a rule whose operation is Save, ignoring case, or blank.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    class SaveController<T> : WriteBackOperationController<T>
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
            return StringUtils.EqualsIgnoreCase("Save", row.Op) || string.IsNullOrWhiteSpace(row.Op);
        }
    }
}
