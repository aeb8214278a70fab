// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MultiLangTextField: a text field with a value for each language.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MultiLangTextField : TextField
    {
        public MultiLangTextField()
        {
        }

        public MultiLangTextField(string key)
        {
            this.Key = key;
        }

        // True when every language in use must be filled.
        public bool MustInputAllMultiLang { get; set; }

        internal override System.Type ValueType
        {
            get { return typeof(LocaleValue); }
        }
    }
}
