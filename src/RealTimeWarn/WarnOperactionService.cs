/*
 * Maps an operation id to its operation code. On the first call for a context, all warning
 * operations are read, those with an id are put into a WarnOperactionContainer, and the container
 * is stored in the shared DataCenterOperactionContainer instance for that context; later calls for
 * the context only look the id up there.
 */
using Kingdee.BOS.App.Core.RealTimeWarn.Container;
using Kingdee.BOS.App.Core.RealTimeWarn.Reader;
using Kingdee.BOS.Core.RealTimeWarn;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnOperactionService
    {
        public List<WarnOperationInfo> GetAllWarnOperactionList(Context ctx)
        {
            WarnOperactionReader reader = new WarnOperactionReader(ctx);
            return reader.GetAllWarnOperactionList();
        }

        public string GetOperationCode(Context ctx, string operactionId)
        {
            var dataCenterContainer = DataCenterOperactionContainer.Instance.Get(ctx);

            if (dataCenterContainer == null)
            {
                dataCenterContainer = new WarnOperactionContainer();
                var list = this.GetAllWarnOperactionList(ctx);
                foreach (var item in list)
                {
                    // Operations without an id cannot be looked up, so they are left out of the
                    // container.
                    if (!string.IsNullOrEmpty(item.OperationId))
                    {
                        dataCenterContainer.AddOrUpdate(item.OperationId, item.Code);
                    }
                }
                // Stores the filled container for this context, so the operation list is read only
                // when no container exists yet.
                DataCenterOperactionContainer.Instance.AddOrUpdate(ctx, dataCenterContainer);
            }

            string code = dataCenterContainer.GetOperactionCode(operactionId);

            return code;
        }
    }
}
