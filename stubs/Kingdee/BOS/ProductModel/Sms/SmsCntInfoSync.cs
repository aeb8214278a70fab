// Stand-in for the platform's Kingdee.BOS.ProductModel.Sms.SmsCntInfoSync: the SMS allowance of a tenant as the management centre hands it on (sealed values).
namespace Kingdee.BOS.ProductModel.Sms
{
    public class SmsCntInfoSync
    {
        public string TenantId { get; set; }

        public string UpdateTime { get; set; }

        public string InitValue { get; set; }

        public string OccurValue { get; set; }

        public string EncryptFac { get; set; }
    }
}
