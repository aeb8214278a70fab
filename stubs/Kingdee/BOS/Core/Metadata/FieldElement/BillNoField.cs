// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BillNoField: the bill number field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BillNoField : TextField
    {
    }
}
