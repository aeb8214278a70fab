// Stand-in for the platform's Kingdee.XT.Open.OpenYunZhiJiaHelper: the open interface client that signs in with an access token instead of a key file; it reaches no server here.
namespace Kingdee.XT.Open
{
    public class OpenYunZhiJiaHelper : OpenAccessHelper
    {
        public OpenYunZhiJiaHelper(string eid, string accessToken, string serverUrl)
            : base(eid, null, serverUrl)
        {
            this.AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }
    }
}
