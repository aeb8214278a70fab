/*
 * Records, for one data entity carrying a business flow field, that field, the entity wrapper, the
 * flow id, and the id and index of the bill it belongs to, all fixed at construction.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.BusinessFlow
{
    internal struct FlowMapDataEntity
    {
        public readonly BusinessFlowField BusinessFlowField;

        public readonly ExtendedDataEntity ExtDataEntity;

        public readonly object BillId;

        public readonly int BillIndex;

        public readonly string FlowId;

        public FlowMapDataEntity(BusinessFlowField field, ExtendedDataEntity dataEntity, string flowId)
        {
            this.BusinessFlowField = field;
            this.ExtDataEntity = dataEntity;
            this.FlowId = flowId;
            DynamicObject rootObject = dataEntity.DataEntity;
            // Climbs parent links to the top-level object, so BillId is the root object's "Id"
            // even when the entity is a detail row; a root entity is used as is.
            while (rootObject.Parent != null)
            {
                rootObject = (DynamicObject)rootObject.Parent;  
            }
            BillId = rootObject["Id"];
            this.BillIndex = dataEntity.DataEntityIndex;
        }
    }
}
