// Stand-in for the platform's Kingdee.BOS.Core.CodeRuleCodeBy: what a segment of a numbering rule takes part in (the number, the serial's key, both).
namespace Kingdee.BOS.Core
{
    public enum CodeRuleCodeBy
    {
        None = 0,
        Element = 1,
        Flow = 2,
        Both = 3
    }
}
