// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AttachmentField: an attachment field.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AttachmentField : Field
    {
        // The type of the file rows the field holds, and the property holding them on the field's entity.
        public DynamicObjectType FileInfoObjectType { get; set; }

        public DynamicProperty FileInfosRefProperty { get; set; }
    }
}
