// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillMultiViews_L: the views of a form in one locale.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillMultiViews_L : AbstractPreInsertData_L
    {
        public List<BillMultiView_L> Items { get; set; } = new List<BillMultiView_L>();

        public void Add(BillMultiView_L view)
        {
            this.Items.Add(view);
        }
    }
}
