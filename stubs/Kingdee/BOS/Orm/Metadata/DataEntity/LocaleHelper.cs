// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.LocaleHelper: names of properties as the database and the locale texts know them.
namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public static class LocaleHelper
    {
        // The property holding an object's name: the one called Name, else the first locale text; null when there is none.
        public static DynamicProperty GetNameProperty(DynamicObjectType dt)
        {
            if (dt == null)
            {
                return null;
            }
            if (dt.Properties.Contains("Name"))
            {
                return dt.Properties["Name"];
            }
            foreach (DynamicProperty property in dt.Properties)
            {
                if (property.PropertyType == typeof(LocaleValue))
                {
                    return property;
                }
            }
            return null;
        }

        // The column a property is stored in (its alias).
        public static string GetColumnName(IDataEntityProperty property)
        {
            return string.IsNullOrEmpty(property.Alias) ? property.Name : property.Alias;
        }
    }
}
