// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MobileStandardsIntegrationConfig: the mobile platform's push settings.
namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class MobileStandardsIntegrationConfig
    {
        public bool SendLightAppMsg { get; set; }

        public bool ResendLightAppMsg { get; set; }

        public int ResendLightAppMsgTimeLimit { get; set; }

        public bool TaskNotSendNotifyMsg { get; set; }
    }
}
