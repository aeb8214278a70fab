// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BillNoInfo: the number given to one bill, or why it has none yet.
using System;

namespace Kingdee.BOS.Core.Metadata
{
    [Serializable]
    public class BillNoInfo
    {
        public string BillNo { get; set; }

        // Shown when the number is only made at save.
        public string EmptyTip { get; set; }
    }
}
