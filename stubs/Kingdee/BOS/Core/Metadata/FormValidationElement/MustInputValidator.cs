// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.MustInputValidator: the rule that a list of fields (entityKey:fieldKey;…) must be filled, named as the library's MustInputValidator that runs it (EntryEntity.MustInputValidation is the entry's own).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class MustInputValidator : AbstractValidation
    {
    }
}
