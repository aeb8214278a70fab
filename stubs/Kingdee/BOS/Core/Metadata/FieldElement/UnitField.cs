// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.UnitField: a unit of measure field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class UnitField : BaseDataField
    {
    }
}
