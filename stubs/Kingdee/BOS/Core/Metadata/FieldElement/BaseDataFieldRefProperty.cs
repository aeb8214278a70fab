// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseDataFieldRefProperty: a property of a referenced form that a base-data field loads (its key, entity and property name).
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseDataFieldRefProperty
    {
        public BaseDataFieldRefProperty()
        {
        }

        public BaseDataFieldRefProperty(string key, string propertyName)
            : this(key, string.Empty, propertyName)
        {
        }

        public BaseDataFieldRefProperty(string key, string entityName, string propertyName)
        {
            this.Key = key;
            this.EntityName = entityName;
            this.PropertyName = propertyName;
        }

        public string Key { get; set; }

        public string EntityName { get; set; }

        public string PropertyName { get; set; }

        public bool IsLocale { get; set; }

        public int DatabaseType { get; set; }
    }
}
