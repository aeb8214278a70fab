// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.MonitorCardDetailModel: a card of a user's monitoring page (a T_BAS_MONITORCARDDETAIL row).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class MonitorCardDetailModel
    {
        public int Seq { get; set; }

        public string CardType { get; set; }

        public string CardName { get; set; }

        public string Parameter { get; set; }
    }
}
