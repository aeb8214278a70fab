// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorBDItemInfo: a selected field that is a base-data field selected with its referenced object.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorBDItemInfo : SelectorItemInfo
    {
        public SelectorBDItemInfo(string key)
            : base(key)
        {
        }

        // The type the referenced object is read as; the field's own when none is set.
        public Orm.Metadata.DataEntity.DynamicObjectType RefDynamicObjectType { get; set; }
    }
}
