// Stand-in for the platform's Kingdee.BOS.Core.Metadata.AbstractElement: the base of metadata elements and their appearances (id, key, name, element type).
namespace Kingdee.BOS.Core.Metadata
{
    public abstract class AbstractElement
    {
        // The stored properties every element has are marked as the ORM marks them, so that a comparison of two elements sees them.
        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public string Id { get; set; }

        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public string Key { get; set; }

        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public LocaleValue Name { get; set; } = new LocaleValue();

        [Kingdee.BOS.Orm.DataEntity.SimpleProperty]
        public int ElementType { get; set; }

        public bool IsInheritElement { get; set; }

        public override string ToString()
        {
            return this.Key;
        }
    }
}
