// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.TextField: a text field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TextField : Field
    {
        public TextField()
        {
        }

        public TextField(string key)
        {
            this.Key = key;
        }

        public int Editlen { get; set; }

        public bool IgnoreTextLegalityValidate { get; set; }
    }
}
