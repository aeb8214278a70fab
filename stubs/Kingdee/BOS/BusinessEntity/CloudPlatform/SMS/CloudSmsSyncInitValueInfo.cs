// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSmsSyncInitValueInfo: the SMS count a data centre starts with, handed to the cloud SMS service.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSmsSyncInitValueInfo : CloudSMSRequest
    {
        public int useSmsCount { get; set; }

        public string customerName { get; set; }

        public string dataCenterId { get; set; }

        public string url { get; set; }
    }
}
