// Stand-in for the platform's Kingdee.BOS.Core.Validation.CompareOpertator: the comparison a rule asks for (1 equal ... 8 less or equal).
namespace Kingdee.BOS.Core.Validation
{
    public enum CompareOpertator
    {
        Equal = 1,
        NotEqual = 2,
        Greater = 5,
        GreaterOrEqual = 6,
        Less = 7,
        LessOrEqual = 8
    }
}
