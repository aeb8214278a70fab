// Stand-in for the platform's Kingdee.BOS.Authentication.SimplePassport: an application's passport (app id and the user it signs in as).
namespace Kingdee.BOS.Authentication
{
    public class SimplePassport
    {
        public string AppId { get; set; }

        public string AppName { get; set; }

        public string DbId { get; set; }

        public string UserName { get; set; }

        public long UserId { get; set; }
    }
}
