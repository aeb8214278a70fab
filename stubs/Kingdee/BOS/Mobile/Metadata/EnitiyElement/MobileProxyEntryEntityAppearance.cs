// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntityAppearance: the appearance of a mobile proxy entry, with that of its source entry.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Mobile.Metadata.EnitiyElement
{
    public class MobileProxyEntryEntityAppearance : EntryEntityAppearance
    {
        // The appearance's own entity, seen as a proxy.
        public new MobileProxyEntryEntity Entity
        {
            get { return base.Entity as MobileProxyEntryEntity; }
            set { base.Entity = value; }
        }

        public EntryEntityAppearance SourceEntryEntityAppearance { get; set; }
    }
}
