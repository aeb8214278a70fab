// Stand-in for the platform's Kingdee.BOS.Msg.SMSMessageInfo: a text message and the phones to send it to.
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.CloudPlatform;

namespace Kingdee.BOS.Msg
{
    public class SMSMessageInfo
    {
        public string SMSMessage { get; set; }

        public string MessgeDetail { get; set; }

        public List<PhoneInfo> PhoneInfos { get; set; }

        public SMSMessageType MessageType { get; set; }

        public string SmsType { get; set; }
    }
}
