// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.TextFieldAppearance: the appearance of a TextField on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TextFieldAppearance : FieldAppearance
    {
        public TextFieldAppearance()
        {
        }

        public TextFieldAppearance(string key)
        {
            this.Key = key;
        }
    }
}
