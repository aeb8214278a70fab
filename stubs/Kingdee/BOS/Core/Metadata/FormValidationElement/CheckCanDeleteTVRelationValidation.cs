// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.CheckCanDeleteTVRelationValidation: the rule that tree nodes with children are not deleted (run by the library's CheckCanDeleteTVRelationValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class CheckCanDeleteTVRelationValidation : AbstractValidation
    {
    }
}
