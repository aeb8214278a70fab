// Stand-in for the platform's Kingdee.BOS.Authentication.LoginType: the kind of login.
namespace Kingdee.BOS.Authentication
{
    public enum LoginType
    {
        NormalERPLogin
    }
}
