// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorOrgItemInfo: a base-data property read as seen by one using organisation.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorOrgItemInfo : SelectorRefItemInfo
    {
        public SelectorOrgItemInfo(string key)
            : base(key)
        {
        }

        public string BillOrgFieldName { get; set; }

        public long UseOrgId { get; set; }

        // The key qualified by the organisation, so one property read for two organisations gives two keys.
        public override string GetSelectFieldKey()
        {
            return string.Format("{0}|{1}|{2}", this.Key, this.BillOrgFieldName, this.UseOrgId);
        }
    }
}
