// Stand-in for the platform's Kingdee.BOS.KDHttpUtility.Post: posts a form and reads the answer, through RequestUtility.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Kingdee.BOS.KDHttpUtility
{
    public static class Post
    {
        public static string PostGetString(string url, Dictionary<string, string> form, Dictionary<string, string> headers, string contentType, int timeout)
        {
            return RequestUtility.HttpPost(url, form, timeout, headers);
        }

        public static T GetResult<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
