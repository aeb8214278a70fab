/*
 * Uncancel controller with no members of its own, so all of its behaviour comes from
 * SaveController.
 */
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.BusinessEntity.BusinessFlow.Constants;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BusinessFlow.OperationController
{
    class UnCancelController<T> : SaveController<T>
        where T : IDbIdentifier<T>
    {
    }
}
