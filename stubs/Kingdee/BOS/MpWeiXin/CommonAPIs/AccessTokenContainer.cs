// Stand-in for the platform's Kingdee.BOS.MpWeiXin.CommonAPIs.AccessTokenContainer: WeChat official account tokens, which no machine here can get; answers with no token.
namespace Kingdee.BOS.MpWeiXin.CommonAPIs
{
    public static class AccessTokenContainer
    {
        public static string TryGetToken(string appId, string appSecret)
        {
            return string.Empty;
        }
    }
}
