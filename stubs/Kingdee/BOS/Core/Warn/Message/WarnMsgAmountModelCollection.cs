// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMsgAmountModelCollection: message counts of alert plans.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMsgAmountModelCollection : List<WarnMsgAmountModel>
    {
    }
}
