// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.ErrorMessageHelper: the local texts of the cloud SMS service's error codes; none are held here, so the service's own description is shown.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public static class ErrorMessageHelper
    {
        public static string GetErrorMessage(int errorCode)
        {
            return string.Empty;
        }
    }
}
