// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseDataFieldAppearance: the appearance of a BaseDataField on a form's layout.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseDataFieldAppearance : FieldAppearance
    {
        // Whether the field's label opens the referred record.
        public bool LableHyperlink { get; set; } = true;

        public BaseDataFieldAppearance()
        {
        }

        public BaseDataFieldAppearance(string key)
        {
            this.Key = key;
        }
    }
}
