// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.PrivateComboField: a combo field with its own item list.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class PrivateComboField : ComboField
    {
        public PrivateEnumType PrivateEnumType { get; set; }
    }
}
