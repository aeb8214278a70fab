// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillMultiViews: the views of a form.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillMultiViews : AbstractPreInsertData
    {
        public List<BillMultiView> Items { get; set; } = new List<BillMultiView>();

        public void Add(BillMultiView view)
        {
            this.Items.Add(view);
        }
    }
}
