// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardDisplayDataCollection: the messages of a user's alert cards.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardDisplayDataCollection : List<WarnCardDisplayData>
    {
    }
}
