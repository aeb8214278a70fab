// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnMessageSetting: an alert plan's message settings.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnMessageSetting
    {
        public DynamicObject WarnMessageSetDataObject { get; set; }

        public WarnMessageMembers Receivers { get; set; }

        public WarnMessageMembers MailAddReceivers { get; set; }

        public SendMessageRule SendMessageRule { get; set; }

        public WarnSolutionMessageType SendModes { get; set; }

        public string TitleSetting { get; set; }

        public string ContentSetting { get; set; }

        public LocaleValue FormatTitle { get; set; }

        public LocaleValue FormatConent { get; set; }

        public bool IsSSendMobileMsg { get; set; }

        public int MobileMsgNumber { get; set; }

        public bool IsSendEMailMsg { get; set; }

        public bool IsSendQywxddMsg { get; set; }

        public bool CanProcessMsg { get; set; }

        public bool AnyUserProcess { get; set; }
    }
}
