// Stand-in for the platform's Kingdee.BOS.Core.Metadata.AbstractElement: the base of metadata elements and their appearances (id, key, name, element type).
namespace Kingdee.BOS.Core.Metadata
{
    public abstract class AbstractElement
    {
        public string Id { get; set; }

        public string Key { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public int ElementType { get; set; }

        public bool IsInheritElement { get; set; }

        public override string ToString()
        {
            return this.Key;
        }
    }
}
