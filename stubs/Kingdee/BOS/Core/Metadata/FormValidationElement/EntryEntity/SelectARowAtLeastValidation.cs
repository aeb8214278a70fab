// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity.SelectARowAtLeastValidation: the rule that exactly one entry row is ticked (run by the library's EntryEntity.SelectARowAtLeastValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity
{
    public class SelectARowAtLeastValidation : AbstractValidation
    {
    }
}
