// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ElementMetadata.ElementType: a kind of metadata element (its classes and the properties it shows).
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.ElementMetadata
{
    public class ElementType
    {
        // The element type of a bill's entry entity; the number is this stand-in's own.
        public const int ELEMENT_BILLENTRY = 35;

        // A field showing a property of the object a base-data field refers to; the number is this stand-in's own.
        public const int ELEMENT_REFFIELD = 9;

        private readonly Dictionary<string, StaticElementProperty> _staticProperties;

        private readonly List<ElementProperty> _properties = new List<ElementProperty>();

        public ElementType()
            : this(new Dictionary<string, StaticElementProperty>())
        {
        }

        // The properties of the element types are taken from this catalogue by id.
        public ElementType(Dictionary<string, StaticElementProperty> staticProperties)
        {
            this._staticProperties = staticProperties ?? new Dictionary<string, StaticElementProperty>();
        }

        public int Id { get; set; }

        public LocaleValue Name { get; set; } = new LocaleValue();

        public LocaleValue Description { get; set; } = new LocaleValue();

        public int Seq { get; set; }

        public int GroupID { get; set; }

        public int EntryId { get; set; }

        public string ImgKey { get; set; }

        public int Type { get; set; }

        public bool Visible { get; set; }

        public string ElementClass { get; set; }

        public string AppearanceClass { get; set; }

        public List<ElementProperty> Properties
        {
            get { return this._properties; }
        }

        // The type shows the catalogue's property of that id, with the spec's default value; ids missing from the catalogue are dropped.
        public void AddPropertyID(string propertyId, ElementPropertySpec spec)
        {
            StaticElementProperty property;
            if (!this._staticProperties.TryGetValue(propertyId, out property))
            {
                return;
            }
            this._properties.RemoveAll(p => p.Id == propertyId);
            this._properties.Add(new ElementProperty(property) { DefaultValue = spec.DefaultValue });
        }

        // A new element of the type's element class with that key.
        public AbstractElement CreateElement(string key)
        {
            return Create(this.ElementClass, key);
        }

        public Appearance CreateAppearance(string key)
        {
            return (Appearance)Create(this.AppearanceClass, key);
        }

        // The type's properties that its appearance class holds.
        public List<ElementProperty> GetAppearancePropertys()
        {
            return PropertysOf(this.AppearanceClass);
        }

        // The type's properties that its element class holds.
        public List<ElementProperty> GetBusinessPropertys()
        {
            return PropertysOf(this.ElementClass);
        }

        private List<ElementProperty> PropertysOf(string className)
        {
            List<ElementProperty> result = new List<ElementProperty>();
            System.Type type = string.IsNullOrWhiteSpace(className) ? null : TypesContainer.GetOrRegister(className);
            if (type == null)
            {
                return result;
            }
            foreach (ElementProperty property in this._properties)
            {
                System.Reflection.PropertyInfo info = string.IsNullOrEmpty(property.PropertyName) ? null : type.GetProperty(property.PropertyName);
                if (info != null)
                {
                    result.Add(property);
                }
            }
            return result;
        }

        // The Key property (its default value is the type's key prefix); a blank one when the type lists none.
        public ElementProperty GetKeyProperty()
        {
            return this.GetProperty("Key") ?? new ElementProperty(new StaticElementProperty("Key", 0, "Key", "Key", string.Empty, 0, 0, 0));
        }

        private static AbstractElement Create(string className, string key)
        {
            System.Type type = TypesContainer.GetOrRegister(className);
            if (type == null)
            {
                throw new KDException("BOS", string.Format("Cannot load the element class {0}.", className));
            }
            AbstractElement element = (AbstractElement)System.Activator.CreateInstance(type);
            element.Key = key;
            element.Id = key;
            return element;
        }

        // The property of that name (the property name of the element class); null when the type has none.
        public ElementProperty GetProperty(string propertyName)
        {
            return this._properties.FirstOrDefault(p => string.Equals(p.PropertyName, propertyName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
