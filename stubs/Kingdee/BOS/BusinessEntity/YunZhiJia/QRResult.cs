// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.QRResult<T>: the reply of a QR code login request of the mobile chat platform.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class QRResult<T>
    {
        public bool success { get; set; }

        public string error { get; set; }

        public string errorCode { get; set; }

        public T data { get; set; }
    }
}
