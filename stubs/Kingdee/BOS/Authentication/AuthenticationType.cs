// Stand-in for the platform's Kingdee.BOS.Authentication.AuthenticationType: how a login is checked.
namespace Kingdee.BOS.Authentication
{
    public enum AuthenticationType
    {
        Validate
    }
}
