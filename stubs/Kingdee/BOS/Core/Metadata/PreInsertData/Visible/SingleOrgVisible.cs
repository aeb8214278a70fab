// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.Visible.SingleOrgVisible: a field and whether a single-organisation system hides it.
namespace Kingdee.BOS.Core.Metadata.PreInsertData.Visible
{
    public class SingleOrgVisible
    {
        public string FieldKey { get; set; }

        public int NotVisible { get; set; }
    }
}
