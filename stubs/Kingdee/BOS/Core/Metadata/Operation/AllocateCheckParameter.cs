// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Operation.AllocateCheckParameter: what a check of base data references before an allocation looks at.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.Operation
{
    public class AllocateCheckParameter
    {
        public long CreateOrgId { get; set; }

        public BusinessInfo CurBusinessInfo { get; set; }

        public List<long> DestOrgIds { get; set; }

        public List<object> SourceIds { get; set; }

        // The keys of the fields to check, comma separated.
        public string CheckFields { get; set; }

        public string TempIntTable { get; set; }

        public string TempStrTable { get; set; }
    }
}
