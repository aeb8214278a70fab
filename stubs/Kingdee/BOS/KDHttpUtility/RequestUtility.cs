// Stand-in for the platform's Kingdee.BOS.KDHttpUtility.RequestUtility: plain HTTP GET and POST through HttpWebRequest, the response read as UTF-8 text.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Kingdee.BOS.KDHttpUtility
{
    public static class RequestUtility
    {
        public static string HttpGet(string url, int timeout)
        {
            HttpWebRequest request = Create(url, "GET", timeout);
            return Read(request);
        }

        public static string HttpPost(string url, Dictionary<string, string> form, int timeout = 0, Dictionary<string, string> headers = null)
        {
            string body = string.Join("&", (form ?? new Dictionary<string, string>()).Select(kv => HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value)));
            HttpWebRequest request = Create(url, "POST", timeout);
            foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
            {
                request.Headers[header.Key] = header.Value;
            }
            return Send(request, Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded");
        }

        public static string HttpPost(string url, byte[] data, string contentType, int timeout)
        {
            return Send(Create(url, "POST", timeout), data ?? new byte[0], contentType);
        }

        public static string HttpPost(string url, CookieContainer cookieContainer, string postData, Encoding encoding, int timeout)
        {
            HttpWebRequest request = Create(url, "POST", timeout);
            request.CookieContainer = cookieContainer;
            return Send(request, (encoding ?? Encoding.UTF8).GetBytes(postData ?? string.Empty), "application/json");
        }

        private static HttpWebRequest Create(string url, string method, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (timeout > 0)
            {
                request.Timeout = timeout;
            }
            return request;
        }

        private static string Send(HttpWebRequest request, byte[] data, string contentType)
        {
            request.ContentType = contentType;
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return Read(request);
        }

        private static string Read(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
