// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.CodeRuleEntry: an entry (segment) of a bill code rule, as read.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class CodeRuleEntry : AbstractPreInsertData
    {
    }
}
