// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendWarnMessageCollection: the merged messages to send.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendWarnMessageCollection : List<SendWarnMessage>
    {
    }
}
