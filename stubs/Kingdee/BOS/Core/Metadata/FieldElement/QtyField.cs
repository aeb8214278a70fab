// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.QtyField: a quantity field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class QtyField : DecimalField
    {
        public string BaseQtyFieldKey { get; set; }

        public int RoundType { get; set; } = 1;
    }
}
