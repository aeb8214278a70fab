// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.NormalResult (and NormalResult<T>): a reply of the mobile chat platform's open interface.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class NormalResult
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public object data { get; set; }
    }

    public class NormalResult<T>
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public T data { get; set; }
    }
}
