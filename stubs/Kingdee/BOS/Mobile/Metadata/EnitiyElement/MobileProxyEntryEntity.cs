// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.EnitiyElement.MobileProxyEntryEntity: a mobile entry that shows an entry of the source bill.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Mobile.Metadata.EnitiyElement
{
    public class MobileProxyEntryEntity : EntryEntity
    {
        public string SourceEntityKey { get; set; }

        public EntryEntity SourceEntryEntity { get; set; }
    }
}
