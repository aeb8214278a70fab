// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.MessageValueCollection: a line of shown values of a light-app alert message.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class MessageValueCollection : List<MessageValue>
    {
    }
}
