// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity.MustInputValidation: a rule on the rows of an entry entity.
namespace Kingdee.BOS.Core.Metadata.FormValidationElement.EntryEntity
{
    public class MustInputValidation : AbstractValidation
    {
        // The fields the rule works on, worked out from its expression.
        public string[] FieldKeys { get; set; } = new string[0];
    }
}
