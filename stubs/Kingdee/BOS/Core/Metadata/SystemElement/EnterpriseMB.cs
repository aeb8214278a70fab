// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SystemElement.EnterpriseMB: the enterprise mail and micro-blog settings (BOS_EnterpriseEmail).
namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class EnterpriseMB
    {
        public string Email { get; set; }

        public string TokenKey { get; set; }

        public string TokenSecret { get; set; }

        public string MicroBlogUrl { get; set; }

        public string CompanyNetworkID { get; set; }
    }
}
