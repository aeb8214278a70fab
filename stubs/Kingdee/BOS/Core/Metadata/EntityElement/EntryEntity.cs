// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntryEntity: an entry (detail rows) entity.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntryEntity : Entity
    {
        public int IsKeyEntry { get; set; }

        public EntryEntity()
        {
            // An entry is of type 1, the type its callers test for (its own validators, sorting by sequence).
            this.EntityType = 1;
        }
    }
}
