// Stand-in for the platform's Kingdee.BOS.Authentication.LoginResult: the outcome of a password check.
namespace Kingdee.BOS.Authentication
{
    public class LoginResult
    {
        public LoginResultType LoginResultType { get; set; }

        public string Message { get; set; }
    }
}
