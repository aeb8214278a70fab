// Stand-in for the platform's Kingdee.BOS.BusinessEntity.HelpAssistant.HelpAssistantantInfo: one help entry of a form with its contents.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.HelpAssistant
{
    public class HelpAssistantantInfo
    {
        public long FID { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public string SubSysId { get; set; }

        public string ObjectId { get; set; }

        public string HelpType { get; set; }

        public int Version { get; set; }

        public bool IsSysSet { get; set; }

        public DateTime validDate { get; set; }

        public List<ContentInfo> Contents { get; set; }
    }
}
