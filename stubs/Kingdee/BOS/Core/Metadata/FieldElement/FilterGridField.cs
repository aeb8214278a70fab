// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.FilterGridField: a field holding a filter grid.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class FilterGridField : Field
    {
        // The form's field the filter row is on.
        public Field Field { get; set; }
    }
}
