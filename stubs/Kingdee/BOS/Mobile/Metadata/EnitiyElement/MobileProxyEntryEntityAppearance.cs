// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntityAppearance: the appearance of a mobile proxy entry, with that of its source entry.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Mobile.Metadata.EnitiyElement
{
    public class MobileProxyEntryEntityAppearance : EntryEntityAppearance
    {
        public new MobileProxyEntryEntity Entity { get; set; }

        public EntryEntityAppearance SourceEntryEntityAppearance { get; set; }
    }
}
