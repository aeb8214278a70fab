// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.IntegerFieldAppearance: the appearance of a IntegerField on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class IntegerFieldAppearance : FieldAppearance
    {
        public IntegerFieldAppearance()
        {
        }

        public IntegerFieldAppearance(string key)
        {
            this.Key = key;
        }
    }
}
