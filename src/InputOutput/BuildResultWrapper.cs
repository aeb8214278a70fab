/*
 * A plain holder of settable properties with no logic, grouping the state of building one import
 * row: its operation result, the entity and row being built with its position, the main
 * organization id and the business info.
 */
using Kingdee.BOS.App.Core.InputOutput.InputOutputRule;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.App.Core.InputOutput
{
    class BuildResultWrapper
    {
        public IOperationResult Result { get; set; }
        public ExtendedDataEntity EntityObjExtend { get; set; }
        public bool SucussStatue { get; set; }
        public RelateRowData CurrentRow { get; set; }
        public Entity Entry { get; set; }
        public int HeadIndex { get; set; }
        public long? mainOrgId { get; set; }
        public BusinessInfo Info { get; set; }
    }
}
