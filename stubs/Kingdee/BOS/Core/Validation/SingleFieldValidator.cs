// Stand-in for the platform's Kingdee.BOS.Core.Validation.SingleFieldValidator: the base of a validator that checks one field (or field list) of a rule.
namespace Kingdee.BOS.Core.Validation
{
    public abstract class SingleFieldValidator : AbstractValidator
    {
    }
}
