// Stand-in for the platform's Kingdee.BOS.BusinessEntity.EnterpriseConfig: an enterprise's settings as the licence cloud keeps them.
namespace Kingdee.BOS.BusinessEntity
{
    public class EnterpriseConfig
    {
        public EnterpriseConfigData data { get; set; }

        public class EnterpriseConfigData
        {
            // How registered users are activated.
            public int need_email { get; set; }
        }
    }
}
