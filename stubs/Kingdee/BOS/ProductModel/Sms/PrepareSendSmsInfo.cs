// Stand-in for the platform's Kingdee.BOS.ProductModel.Sms.PrepareSendSmsInfo: the SMS counts the management centre holds for a tenant.
namespace Kingdee.BOS.ProductModel.Sms
{
    public class PrepareSendSmsInfo
    {
        public int ActualSendCount { get; set; }

        public int PrepareSendCount { get; set; }
    }
}
