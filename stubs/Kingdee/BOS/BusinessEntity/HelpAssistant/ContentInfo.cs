// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.ContentInfo: one content block of a help entry.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class ContentInfo
    {
        public long EntryId { get; set; }

        public string CType { get; set; }

        public string CTitle { get; set; }

        public int Seq { get; set; }

        public List<DetailInfo> Details { get; set; }
    }
}
