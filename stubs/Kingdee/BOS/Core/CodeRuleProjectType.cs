// Stand-in for the platform's Kingdee.BOS.Core.CodeRuleProjectType: the kind of a numbering rule segment (FPROJECTTYPE of the rule's entries).
namespace Kingdee.BOS.Core
{
    public enum CodeRuleProjectType
    {
        Word = 1,
        Date = 2,
        FlowCode = 3,
        Text = 4,
        Text2 = 5,
        LongText = 6,
        Number = 7,
        Combo = 8,
        Base = 9,
        Flow = 10,
        Code = 11,
        BillDate = 12,
        BillFormat = 13,
        Organization = 14,
        Cust = 15
    }
}
