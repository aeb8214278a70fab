// Stand-in for the platform's Kingdee.BOS.BusinessEntity.YunZhiJia.YZJKey: the team secrets the cloud open API returns for a product serial number.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.YunZhiJia
{
    public class YZJKey
    {
        public List<Secret> secrets { get; set; }

        public class Secret
        {
            public string alias { get; set; }

            public string secret { get; set; }
        }
    }
}
