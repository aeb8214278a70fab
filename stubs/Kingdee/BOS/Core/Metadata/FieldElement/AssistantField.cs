// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.AssistantField: a field referencing an assistant-data item.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class AssistantField : BaseDataField
    {
    }
}
