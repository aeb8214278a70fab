// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MulAssistantField: a field referencing several assistant-data items.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MulAssistantField : AssistantField
    {
        public DynamicProperty RefEntityDynamicProperty { get; set; }
    }
}
