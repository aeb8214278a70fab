// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.QRCodeInfo: the request for a QR login code of the mobile chat platform.
namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class QRCodeInfo
    {
    }
}
