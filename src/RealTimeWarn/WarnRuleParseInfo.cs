/*
 * Input for evaluating one rule: the warn data, the rule itself and the business object type id.
 */
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnRuleParseInfo
    {
        public RLWarnData WarnData { get; set; }

        public RealTimeWarnRule WarnRule { get; set; }

        public string ObjectTypeId { get; set; }
    }
}
