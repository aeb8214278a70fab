// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.SourceBillNoField: the source bill number field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class SourceBillNoField : Field
    {
        public int Editlen { get; set; }
    }
}
