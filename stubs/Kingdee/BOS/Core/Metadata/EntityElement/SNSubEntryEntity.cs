// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SNSubEntryEntity: the serial-number rows under an entry (element type 60531).
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SNSubEntryEntity : SubEntryEntity
    {
    }
}
