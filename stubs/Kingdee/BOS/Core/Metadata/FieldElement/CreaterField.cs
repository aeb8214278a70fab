// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.CreaterField: the creator field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class CreaterField : UserField
    {
    }
}
