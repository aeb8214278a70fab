// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MobileManagerUrl: the mobile platform's portal addresses.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class MobileManagerUrl
    {
        public string HostUrl { get; set; }

        public string AppPortUrl { get; set; }

        public string MsgPortUrl { get; set; }

        public string WebPortUrl { get; set; }

        public List<MsgPortUrl> MsgPortUrlList { get; set; }
    }
}
