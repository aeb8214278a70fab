// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.UserField: a user field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class UserField : BaseDataField
    {
    }
}
