// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntityAppearance: how a sub entry entity is shown on a layout.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SubEntryEntityAppearance : EntryEntityAppearance
    {
    }
}
