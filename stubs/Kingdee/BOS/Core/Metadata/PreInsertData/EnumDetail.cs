// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumDetail: an item of an enum (a row of T_META_FORMENUMITEM).
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumDetail
    {
        // The enum's id, and the item's own id.
        public string Id { get; set; }

        public string DetailId { get; set; }

        public string Value { get; set; }

        public int Seq { get; set; }

        public bool Invalid { get; set; }
    }
}
