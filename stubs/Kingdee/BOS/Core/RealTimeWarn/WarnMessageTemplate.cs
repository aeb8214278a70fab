// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnMessageTemplate: the message template, receivers and channels of a real-time alert rule.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnMessageTemplate
    {
        public WarnMessageTemplate()
        {
            this.Channels = new List<int>();
        }

        public string TemplateId { get; set; }

        public string ReceiverId { get; set; }

        public List<int> Channels { get; set; }
    }
}
