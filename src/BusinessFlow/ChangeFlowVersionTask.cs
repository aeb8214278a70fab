/*
 * Holds the inputs for one flow-version change job: the form id, its business metadata and entity,
 * the table name, and the entity ids to process.
 */
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal class ChangeFlowVersionTask
    {
        public ChangeFlowVersionTask()
        {
            // EntityIds starts as an empty list, so callers can add ids without a null check.
            this.EntityIds = new List<long>();
        }
        public string FormId { get; set; }
        public BusinessInfo BusinessInfo { get; set; }
        public Entity Entity { get; set; }
        public string TableName { get; set; }
        public List<long> EntityIds { get; set; }
    }
}
