// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSCreateRequest: a request to create an SMS signature with its template.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSCreateRequest : CloudSMSRequest
    {
    }
}
