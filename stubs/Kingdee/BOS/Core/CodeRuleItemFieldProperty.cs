// Stand-in for the platform's Kingdee.BOS.Core.CodeRuleItemFieldProperty: which property of a base-data segment goes into a number (its code text, name or help code).
namespace Kingdee.BOS.Core
{
    public enum CodeRuleItemFieldProperty
    {
        Text = 0,
        Name = 1,
        HelpCode = 2
    }
}
