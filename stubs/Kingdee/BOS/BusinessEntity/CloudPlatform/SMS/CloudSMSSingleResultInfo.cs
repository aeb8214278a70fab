// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSSingleResultInfo: the cloud SMS service's answer to a send to one phone.
using Kingdee.BOS.BusinessEntity.CloudPlatform;

namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSSingleResultInfo : CloudApiInfo
    {
        public int fee { get; set; }
    }
}
