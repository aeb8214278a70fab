// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.CloudSMSInfo: a text message handed to the cloud SMS gateway.
using System.Collections.Generic;
using Kingdee.BOS.Msg;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class CloudSMSInfo
    {
        public SMSMessageType MessageType { get; set; }

        public string SMSMessage { get; set; }

        public string MessgeDetail { get; set; }

        public string smsType { get; set; }

        // The template to send with; empty takes the one of the message kind.
        public string smscode { get; set; }

        public List<PhoneInfo> PhoneInfos { get; set; }
    }
}
