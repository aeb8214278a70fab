// Stand-in for the platform's Kingdee.BOS.Core.Warn.LlightApp.SummaryMessage: a light-app alert summary as a user sees it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.LlightApp
{
    public class SummaryMessage
    {
        public long SummryMessageId { get; set; }

        public int SettingAppId { get; set; }

        public string WarnSolutionId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public List<MemssageContentLine> ContentLines { get; set; }

        public DateTime DateTime { get; set; }

        public int Status { get; set; }

        public string FontColor { get; set; }

        public int WarnLevle { get; set; }
    }
}
