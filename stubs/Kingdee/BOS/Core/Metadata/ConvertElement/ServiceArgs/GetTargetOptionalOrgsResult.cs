// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs.GetTargetOptionalOrgsResult: the organisations a converted bill may belong to.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs
{
    [Serializable]
    public class GetTargetOptionalOrgsResult
    {
        public bool WithMainOrg { get; set; }

        public bool ShowTargetOrgControl { get; set; }

        public List<long> OrgIds { get; set; } = new List<long>();
    }
}
