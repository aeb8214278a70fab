// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity: an entry (detail rows) entity.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntryEntity : Entity
    {
        public int IsKeyEntry { get; set; }

        public EntryEntity()
        {
            this.EntityType = Metadata.EntityElement.EntityType.EntityType_Entry;
        }
    }
}
