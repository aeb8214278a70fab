// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Visible.SingleOrgVisibles: the fields a form hides in a single-organisation system.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.Visible
{
    public class SingleOrgVisibles : AbstractPreInsertData
    {
        public string FormId { get; set; }

        public List<SingleOrgVisible> items { get; set; } = new List<SingleOrgVisible>();
    }
}
