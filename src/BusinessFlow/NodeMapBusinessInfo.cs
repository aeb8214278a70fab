/*
 * Pairs a business flow node with the business metadata, entity and table name it maps to, as a
 * plain property bag whose properties callers fill themselves.
 */
using Kingdee.BOS.App.Core.BusinessFlow;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal class NodeMapBusinessInfo
    {
        public NodeElement Node { get; set; }
        public BusinessInfo BusinessInfo { get; set; }
        public Entity Entity { get; set; }
        public string TableName { get; set; }
    }
}
