// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnH5LayoutCardInfo: the layout card an alert puts on the mobile home page.
using System;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnH5LayoutCardInfo
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public int CreatorID { get; set; }

        public int ModifierID { get; set; }

        public int AuditorID { get; set; }

        public int ForbidderID { get; set; }

        public string DocumentStatus { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ModifyDate { get; set; }

        public DateTime AuditDate { get; set; }

        public string ForbidStatus { get; set; }

        public string IsSysPreset { get; set; }

        public int CardType { get; set; }

        public string IsAutoHeight { get; set; }

        public string ThumbnailImage { get; set; }

        public string Parameter { get; set; }

        public string IsRepeat { get; set; }
    }
}
