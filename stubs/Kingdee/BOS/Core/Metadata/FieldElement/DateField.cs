// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.DateField: a date field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DateField : DateTimeField
    {
    }
}
