// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.PrivateEnumItem: an item of a private combo field's enumeration.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class PrivateEnumItem
    {
        public string Id { get; set; }

        public string Value { get; set; }

        public LocaleValue Caption { get; set; } = new LocaleValue();

        public int Seq { get; set; }

        public bool Invalid { get; set; }
    }
}
