// Stand-in for the platform's Kingdee.BOS.ProductModel.Sms.InitSmsModel: a data centre's SMS figures, handed to the management centre.
namespace Kingdee.BOS.ProductModel.Sms
{
    public class InitSmsModel
    {
        public string TenantId { get; set; }

        public string DbId { get; set; }

        public bool SpecialCust { get; set; }

        public int SendedCnt { get; set; }
    }
}
