// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendLightAppMessageCollection: light-app summaries by user.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendLightAppMessageCollection : List<KeyValuePair<long, SendLightAppMessage>>
    {
        public void Add(long userId, SendLightAppMessage message)
        {
            this.Add(new KeyValuePair<long, SendLightAppMessage>(userId, message));
        }

        public SendLightAppMessage GetFirstOrDefaultAppMessage(long userId)
        {
            return this.Where(x => x.Key == userId).Select(x => x.Value).FirstOrDefault();
        }
    }
}
