// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.LargeTextField: a long text field.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class LargeTextField : TextField
    {
        public string TagFieldName { get; set; }

        public DynamicProperty TagDynamicProperty { get; set; }
    }
}
