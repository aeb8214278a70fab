// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Operation.AllocateCheckResult: referenced base data of one form not yet allocated to an organisation.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.Operation
{
    public class AllocateCheckResult
    {
        public string FormId { get; set; }

        public string FormName { get; set; }

        public int FCount { get; set; }

        public long FOrgId { get; set; }

        public List<object> PKIDS { get; set; }
    }
}
