// Stand-in for the platform's Kingdee.BOS.Authentication.LoginResultType.
namespace Kingdee.BOS.Authentication
{
    public enum LoginResultType
    {
        Failure = 0,
        Successful = 1,
        PWInvalid_Required = 3,
        IllegalPassword = 4,
        AdminUser = 5
    }
}
