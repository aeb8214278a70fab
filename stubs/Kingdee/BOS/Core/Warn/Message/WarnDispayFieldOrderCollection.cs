// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDispayFieldOrderCollection: the sort keys of an alert plan's message list.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDispayFieldOrderCollection : List<WarnDispayFieldOrder>
    {
    }
}
