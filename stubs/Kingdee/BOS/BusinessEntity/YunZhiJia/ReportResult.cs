// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.ReportResult<T>: a reply of the mobile chat platform's server.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class ReportResult<T>
    {
        public bool success { get; set; }

        public string error { get; set; }

        public int errorCode { get; set; }

        public T data { get; set; }
    }
}
