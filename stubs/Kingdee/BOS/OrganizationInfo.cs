// Stand-in for the platform's Kingdee.BOS.OrganizationInfo: the organisation a context works in.
using System.Collections.Generic;

namespace Kingdee.BOS
{
    public class OrganizationInfo
    {
        public long ID { get; set; }

        public LocaleValue Name { get; set; }

        public List<long> FunctionIds { get; set; } = new List<long>();

        public string AcctOrgType { get; set; }
    }
}
