// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.LoadInstancesByCrossEntityIdArgs: the rows of a form's entity whose flow instances to load across entities.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class LoadInstancesByCrossEntityIdArgs : LoadInstancesByEntityIdArgs
    {
        public LoadInstancesByCrossEntityIdArgs(string formId, string entityKey, long[] entityIds)
            : base(formId, entityKey, entityIds)
        {
        }

        public bool EnableCrossEntity { get; set; }
    }
}
