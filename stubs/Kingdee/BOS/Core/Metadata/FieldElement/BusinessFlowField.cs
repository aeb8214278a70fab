// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BusinessFlowField: the business flow field of a bill.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BusinessFlowField : Field
    {
        public DynamicProperty RefIDDynamicProperty { get; set; }

        public DynamicObjectType RefFormDynamicObjectType { get; set; }
    }
}
