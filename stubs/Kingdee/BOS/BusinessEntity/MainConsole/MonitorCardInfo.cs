// Stand-in for the platform's Kingdee.BOS.BusinessEntity.MainConsole.MonitorCardInfo: a card of the user's monitor list.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.MainConsole
{
    public class MonitorCardInfo
    {
        public int Id { get; set; }

        public string CardTypeId { get; set; }

        public string CardName { get; set; }

        public int Seq { get; set; }

        public string Parameter { get; set; }
    }
}
