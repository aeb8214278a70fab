// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.UserAccessToken: a user's access token of the cloud space service.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class UserAccessToken
    {
        public string access_token { get; set; }
    }
}
