// Stand-in for the platform's Kingdee.BOS.BusinessEntity.SMSConfig.SMSModifyPWReturnInfo: the outcome of changing an SMS gateway password.
namespace Kingdee.BOS.BusinessEntity.SMSConfig
{
    public class SMSModifyPWReturnInfo
    {
        public int SendResultId { get; set; }

        public string SendResultMessage { get; set; }
    }
}
