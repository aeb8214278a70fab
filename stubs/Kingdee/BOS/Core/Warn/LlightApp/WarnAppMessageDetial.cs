// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.WarnAppMessageDetial: one light-app alert message, as head and rows of values.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class WarnAppMessageDetial
    {
        public WarnAppMessageDetial()
        {
            this.Head = new MessageValueCollection();
            this.Rows = new List<MessageValueCollection>();
        }

        public long MessageId { get; set; }

        public int Status { get; set; }

        public MessageValueCollection Head { get; set; }

        public List<MessageValueCollection> Rows { get; set; }
    }
}
