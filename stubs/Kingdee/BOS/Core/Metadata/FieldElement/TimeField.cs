// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.TimeField: a time field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TimeField : Field
    {
    }
}
