// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.SMS.CloudSMSRequest: a request to the cloud SMS service, with the product instance it comes from.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform.SMS
{
    public class CloudSMSRequest
    {
        public string identificationID { get; set; }

        public string prod_inst_code { get; set; }

        public string prdSerialNo { get; set; }
    }
}
