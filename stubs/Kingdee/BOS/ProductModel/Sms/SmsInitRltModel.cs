// Stand-in for the platform's Kingdee.BOS.ProductModel.Sms.SmsInitRltModel: the management centre's answer to an SMS set-up.
namespace Kingdee.BOS.ProductModel.Sms
{
    public class SmsInitRltModel
    {
        public bool SucessFlg { get; set; }

        public bool FirstTimeInit { get; set; }
    }
}
