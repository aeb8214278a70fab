// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ISV: the supplier (independent software vendor) a metadata belongs to.
using System;

namespace Kingdee.BOS.Core.Metadata
{
    public class ISV
    {
        public string Name { get; set; }

        public string ISVSignal { get; set; }

        public string Id { get; set; }

        // The prefix of the tables and entries this supplier's metadata creates.
        public string DevCode { get; set; }

        public bool IsKingdee()
        {
            return string.Equals((this.Name ?? string.Empty).Trim(), "kingdee", StringComparison.OrdinalIgnoreCase);
        }
    }
}
