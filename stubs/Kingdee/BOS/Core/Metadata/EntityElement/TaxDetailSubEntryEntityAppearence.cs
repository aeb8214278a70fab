// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.TaxDetailSubEntryEntityAppearence: how a tax detail sub entry entity is shown on a layout.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class TaxDetailSubEntryEntityAppearence : SubEntryEntityAppearance
    {
    }
}
