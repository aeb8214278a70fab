// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.DateTimeFieldAppearance: the appearance of a DateTimeField on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class DateTimeFieldAppearance : FieldAppearance
    {
        public DateTimeFieldAppearance()
        {
        }

        public DateTimeFieldAppearance(string key)
        {
            this.Key = key;
        }
    }
}
