// Stand-in for the platform's Kingdee.BOS.Authentication.LoginInfo: what a client sends to log in.
namespace Kingdee.BOS.Authentication
{
    public class LoginInfo
    {
        public string AcctID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Lcid { get; set; }

        public AuthenticationType AuthenticateType { get; set; }

        public LoginType LoginType { get; set; }

        public bool PasswordIsEncrypted { get; set; }
    }
}
