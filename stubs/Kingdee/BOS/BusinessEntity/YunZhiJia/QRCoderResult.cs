// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.QRCoderResult: a QR login code of the mobile chat platform (T_BAS_QRCODE).
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class QRCoderResult
    {
        public string token { get; set; }

        public string ticket { get; set; }

        public long expiretime { get; set; }

        public string url { get; set; }
    }
}
