// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSModelRequest: a request to create or change an SMS template.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSModelRequest : CloudSMSRequest
    {
        public string name { get; set; }

        public int type { get; set; }

        public int sign_id { get; set; }

        public string content { get; set; }

        public string receivePhone { get; set; }
    }
}
