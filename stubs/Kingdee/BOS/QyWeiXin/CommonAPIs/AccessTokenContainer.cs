// Stand-in for the platform's Kingdee.BOS.QyWeiXin.CommonAPIs.AccessTokenContainer: enterprise WeChat's access tokens, which no machine here can get; answers with no token.
namespace Kingdee.BOS.QyWeiXin.CommonAPIs
{
    public static class AccessTokenContainer
    {
        public static string TryGetToken(string corpId, string corpSecret)
        {
            return string.Empty;
        }

        public static string TryGetQyToken(string corpId, string corpSecret)
        {
            return string.Empty;
        }
    }
}
