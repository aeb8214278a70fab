// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ModifyerField: the last modifier field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ModifyerField : UserField
    {
    }
}
