// Stand-in for the platform's Kingdee.BOS.KDHttpUtility.HttpResult: the JSON envelope of a web service answer.
namespace Kingdee.BOS.KDHttpUtility
{
    public class HttpResult
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }
    }
}
