// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendDisplayWarnMessageCollection: the alert display records to save.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendDisplayWarnMessageCollection : List<SendDisplayWarnMessage>
    {
    }
}
