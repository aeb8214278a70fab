// Stand-in for the platform's Kingdee.BOS.Core.Bill.BillDesignInfo.BillDesignInfo: the design of a bill report (the bill columns it binds).
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Bill.BillDesignInfo
{
    public class BillDesignInfo
    {
        // The keys of the bill's fields the report shows.
        public List<string> BindingColumns { get; set; } = new List<string>();
    }
}
