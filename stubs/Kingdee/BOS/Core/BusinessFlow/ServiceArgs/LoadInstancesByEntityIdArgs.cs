// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.LoadInstancesByEntityIdArgs: the rows of a form's entity whose flow instances to load.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class LoadInstancesByEntityIdArgs
    {
        public LoadInstancesByEntityIdArgs(string formId, string entityKey, long[] entityIds)
        {
            this.FormId = formId;
            this.EntityKey = entityKey;
            this.EntityIds = entityIds;
        }

        public string FormId { get; set; }

        public string EntityKey { get; set; }

        public long[] EntityIds { get; set; }

        public bool LoadByMasterId { get; set; }
    }
}
