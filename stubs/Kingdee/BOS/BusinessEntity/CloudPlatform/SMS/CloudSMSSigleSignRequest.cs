// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSSigleSignRequest: a request for one SMS signature.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSSigleSignRequest : CloudSMSRequest
    {
    }
}
