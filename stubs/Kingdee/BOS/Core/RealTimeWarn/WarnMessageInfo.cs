// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnMessageInfo: a message a real-time alert sent.
namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnMessageInfo
    {
        public string MessageId { get; set; }

        public string RuleName { get; set; }

        public RLWarnData WarnData { get; set; }

        public int Model { get; set; }
    }
}
