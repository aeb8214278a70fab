// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseUnitField: the base unit field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseUnitField : UnitField
    {
    }
}
