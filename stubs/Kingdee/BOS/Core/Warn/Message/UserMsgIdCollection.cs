// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.UserMsgIdCollection: the message ids of one user.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class UserMsgIdCollection<T> : List<T>
    {
    }
}
