// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.SendWarnCardMessageCollection: the alert card records to save.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class SendWarnCardMessageCollection : List<SendWarnCardMessage>
    {
    }
}
