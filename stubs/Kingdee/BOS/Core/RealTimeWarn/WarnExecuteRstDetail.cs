// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnExecuteRstDetail: the outcome of one rule in a real-time alert run.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnExecuteRstDetail
    {
        public string RuleId { get; set; }

        public string WarnLevel { get; set; }

        public string MessageChannel { get; set; }

        public string SendStatus { get; set; }

        public string Description { get; set; }
    }
}
