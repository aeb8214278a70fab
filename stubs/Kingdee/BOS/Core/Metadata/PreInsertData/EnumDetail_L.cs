// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.EnumDetail_L: an enum item's caption in one locale (T_META_FORMENUMITEM_L); Id is the item's id.
namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class EnumDetail_L : AbstractPreInsertData_L
    {
        public string PkId { get; set; }
    }
}
