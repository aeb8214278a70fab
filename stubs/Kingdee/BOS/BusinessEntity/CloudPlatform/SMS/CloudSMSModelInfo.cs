// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSModelInfo: an SMS template of the cloud SMS service.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSModelInfo
    {
    }
}
