// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.SignInfo: a created SMS signature.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class SignInfo
    {
    }
}
