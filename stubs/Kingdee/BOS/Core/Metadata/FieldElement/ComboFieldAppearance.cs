// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ComboFieldAppearance: the appearance of a ComboField on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ComboFieldAppearance : FieldAppearance
    {
        public ComboFieldAppearance()
        {
        }

        public ComboFieldAppearance(string key)
        {
            this.Key = key;
        }
    }
}
