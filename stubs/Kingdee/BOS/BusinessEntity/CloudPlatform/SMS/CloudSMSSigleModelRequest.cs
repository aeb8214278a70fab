// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSSigleModelRequest: a request for one SMS template.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSSigleModelRequest : CloudSMSRequest
    {
    }
}
