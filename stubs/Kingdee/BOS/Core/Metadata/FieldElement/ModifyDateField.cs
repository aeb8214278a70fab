// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ModifyDateField: the last modification date field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ModifyDateField : DateTimeField
    {
    }
}
