// Stand-in for the platform's Kingdee.BOS.BusinessEntity.SMSConfig.SMSCheckResultInfo: the outcome of checking an SMS gateway account.
namespace Kingdee.BOS.BusinessEntity.SMSConfig
{
    public class SMSCheckResultInfo
    {
        public int Balance { get; set; }

        public int SendResultId { get; set; }

        public string SendResultMessage { get; set; }
    }
}
