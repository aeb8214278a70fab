// Stand-in for the platform's Kingdee.BOS.Core.AuthenticateType: how a Web API login is authenticated.
namespace Kingdee.BOS.Core
{
    public enum AuthenticateType
    {
        AuthenticateLog = 0
    }
}
