// Stand-in for the platform's Kingdee.BOS.BusinessEntity.CloudPlatform.CloudApiInfo: what the cloud SMS gateway answers to a send.
namespace Kingdee.BOS.BusinessEntity.CloudPlatform
{
    public class CloudApiInfo
    {
        // 0 when the send succeeded.
        public int errcode { get; set; }

        public string description { get; set; }
    }
}
