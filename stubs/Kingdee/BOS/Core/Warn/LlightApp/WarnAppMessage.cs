// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnAppMessage: a light-app alert summary with its message groups.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnAppMessage
    {
        public WarnAppMessage()
        {
            this.MessageGroup = new List<MessageGroup>();
        }

        public long MessageId { get; set; }

        public int DispalyModel { get; set; }

        public int SettingId { get; set; }

        public List<MessageGroup> MessageGroup { get; set; }
    }
}
