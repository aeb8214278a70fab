// Stand-in for the platform's Kingdee.BOS.Core.Metadata.Util.PropertyUtil: reads a metadata element's property by its name.
using System.Reflection;

namespace Kingdee.BOS.Core.Metadata.Util
{
    public static class PropertyUtil
    {
        // Null when the element has no readable public property of that name.
        public static object GetPropertyValue(object element, string propertyName)
        {
            PropertyInfo property = element == null ? null : element.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property == null || !property.CanRead ? null : property.GetValue(element, null);
        }

        // Gives a new element the default values its type lists for its business properties (a blank one is none).
        public static void SetBusinessDefaultValue(AbstractElement element, ElementMetadata.ElementType elementType, int localeId)
        {
            SetDefaultValues(element, elementType.GetBusinessPropertys(), localeId);
        }

        // Gives a new appearance the default values its type lists for its appearance properties.
        public static void SetAppearenceDefaultValue(Appearance appearance, ElementMetadata.ElementType elementType, int localeId)
        {
            SetDefaultValues(appearance, elementType.GetAppearancePropertys(), localeId);
        }

        private static void SetDefaultValues(object element, System.Collections.Generic.IEnumerable<ElementMetadata.ElementProperty> properties, int localeId)
        {
            foreach (ElementMetadata.ElementProperty item in properties)
            {
                if (string.IsNullOrEmpty(item.DefaultValue))
                {
                    continue;
                }
                PropertyInfo property = element.GetType().GetProperty(item.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    continue;
                }
                if (property.PropertyType == typeof(LocaleValue))
                {
                    LocaleValue value = property.GetValue(element, null) as LocaleValue;
                    if (value == null)
                    {
                        value = new LocaleValue();
                        if (!property.CanWrite)
                        {
                            continue;
                        }
                        property.SetValue(element, value, null);
                    }
                    value[localeId] = item.DefaultValue;
                }
                else if (property.CanWrite)
                {
                    System.Type target = System.Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    object value = target.IsEnum ? System.Enum.Parse(target, item.DefaultValue, true)
                        : target == typeof(bool) ? (object)(item.DefaultValue == "1" || item.DefaultValue.Equals("true", System.StringComparison.OrdinalIgnoreCase))
                        : System.Convert.ChangeType(item.DefaultValue, target, System.Globalization.CultureInfo.InvariantCulture);
                    property.SetValue(element, value, null);
                }
            }
        }
    }
}
