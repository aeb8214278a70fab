// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardModelCollection: a user's alert cards.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardModelCollection : List<WarnCardModel>
    {
    }
}
