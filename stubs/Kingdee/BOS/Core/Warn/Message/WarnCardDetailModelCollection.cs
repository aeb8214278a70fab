// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardDetailModelCollection: the alert messages of a card.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardDetailModelCollection : List<WarnCardDetailModel>
    {
    }
}
