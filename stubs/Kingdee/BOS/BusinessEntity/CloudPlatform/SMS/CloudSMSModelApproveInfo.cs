// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSModelApproveInfo: the approval state of an SMS template.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSModelApproveInfo
    {
    }
}
