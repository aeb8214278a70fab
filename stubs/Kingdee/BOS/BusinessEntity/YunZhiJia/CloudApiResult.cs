// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.CloudApiResult<T>: a reply of the cloud open API (errcode 0 is success).
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class CloudApiResult<T>
    {
        public int errcode { get; set; }

        public string description { get; set; }

        public T data { get; set; }
    }
}
