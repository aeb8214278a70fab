// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.StaticElementProperty: a property of metadata elements as the catalogue describes it.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class StaticElementProperty
    {
        public StaticElementProperty(string id, int groupId, string name, string propertyName, string editorClass, int seq, int type, int flag)
        {
            this.Id = id;
            this.GroupId = groupId;
            this.Name = new LocaleValue(name);
            this.PropertyName = propertyName;
            this.EditorClass = editorClass;
            this.Seq = seq;
            this.Type = type;
            this.Flag = flag;
        }

        public string Id { get; set; }

        public int GroupId { get; set; }

        public LocaleValue Name { get; set; }

        public string PropertyName { get; set; }

        public string EditorClass { get; set; }

        public int Seq { get; set; }

        public int Type { get; set; }

        public int Flag { get; set; }

        // Whether the property's value is kept per language (FMulLanguage).
        public bool IsLocalizable { get; set; }

        public LocaleValue Description { get; set; } = new LocaleValue();

        public string CheckRule { get; set; }

        public int BindingFlags { get; set; }

        public string PropClass { get; set; }

        public string AfterClass { get; set; }

        public int ExtProperty { get; set; }

        public int ImportantLevel { get; set; }
    }
}
