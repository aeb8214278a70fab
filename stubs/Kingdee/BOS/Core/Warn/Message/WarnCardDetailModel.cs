// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardDetailModel: one alert message of a card, as its handling window shows it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardDetailModel
    {
        public string Id { get; set; }

        public string MessageID { get; set; }

        public int ProcessStatus { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public int Level { get; set; }

        public string Date { get; set; }

        public string Name { get; set; }
    }
}
