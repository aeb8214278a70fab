// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BusinessFlowField: the business flow field of a bill.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BusinessFlowField : Field
    {
        public DynamicProperty RefIDDynamicProperty { get; set; }

        public DynamicObjectType RefFormDynamicObjectType { get; set; }

        // The field holds the id of the flow version the bill runs in.
        internal override void RegisterDynamicProperty(DynamicObjectType entityType)
        {
            base.RegisterDynamicProperty(entityType);
            this.RefIDDynamicProperty = this.DynamicProperty;
        }
    }
}
