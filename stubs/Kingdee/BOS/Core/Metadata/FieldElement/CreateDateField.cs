// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.CreateDateField: the creation date field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class CreateDateField : DateTimeField
    {
    }
}
