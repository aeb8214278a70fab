/*
 * Creates the rule parser; Create returns a new RuleParser on every call.
 */
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnRuleParserFactory
    {
        public IRuleParser Create()
        {
            return new RuleParser();
        }
    }
}
