// Stand-in for the platform's Kingdee.BOS.Core.YunZhiJia.QRCodeHelper: asks the mobile chat platform for a QR login code; no server is reached here, so it answers unreachable.
using Kingdee.BOS.BusinessEntity.YunZhiJia;

namespace Kingdee.BOS.Core.YunZhiJia
{
    public static class QRCodeHelper
    {
        public static QRResult<QRCoderResult> GetQRCode(QRCodeInfo codeInfo)
        {
            return new QRResult<QRCoderResult> { success = false, error = "mobile chat platform unreachable" };
        }
    }
}
