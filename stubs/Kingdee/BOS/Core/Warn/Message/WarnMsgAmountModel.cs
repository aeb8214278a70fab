// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMsgAmountModel: the number of an alert plan's messages on each of the last five days.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMsgAmountModel
    {
        public string WarnId { get; set; }

        public string Name { get; set; }

        public DateTime Date { get; set; }

        public DateTime DateOne { get; set; }

        public DateTime DateTwo { get; set; }

        public DateTime DateThree { get; set; }

        public DateTime DateFour { get; set; }

        public int Amount { get; set; }

        public int AmountOne { get; set; }

        public int AmountTwo { get; set; }

        public int AmountThree { get; set; }

        public int AmountFour { get; set; }
    }
}
