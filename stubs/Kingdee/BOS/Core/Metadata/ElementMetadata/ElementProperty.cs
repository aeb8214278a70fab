// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.ElementProperty: a property that an element type shows.
namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class ElementProperty
    {
        public ElementProperty(StaticElementProperty property)
        {
            this.StaticProperty = property;
        }

        public StaticElementProperty StaticProperty { get; private set; }

        // The value a new element of the type starts with.
        public string DefaultValue { get; set; }

        public bool IsLocalizable
        {
            get { return this.StaticProperty.IsLocalizable; }
        }

        public string Id
        {
            get { return this.StaticProperty.Id; }
        }

        public LocaleValue Name
        {
            get { return this.StaticProperty.Name; }
        }

        public string PropertyName
        {
            get { return this.StaticProperty.PropertyName; }
        }
    }
}
