// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.SubEntryEntity: an entry of an entry.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class SubEntryEntity : EntryEntity
    {
        public string ParentEntityKey { get; set; }

        public new EntryEntity ParentEntity
        {
            get { return base.ParentEntity as EntryEntity; }
            set { base.ParentEntity = value; }
        }
    }
}
