// Stand-in for the platform's Kingdee.BOS.Util.EnumHelper: the description of an enum value, for messages.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Kingdee.BOS.Util
{
    public static class EnumHelper
    {
        // The value may be given by name or by number; its Description attribute is returned, else its name.
        public static string GetEnumDescByValue<T>(string value) where T : struct
        {
            T item;
            if (!Enum.TryParse(value, true, out item))
            {
                return value;
            }
            string name = item.ToString();
            FieldInfo field = typeof(T).GetField(name);
            var desc = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return desc == null ? name : desc.Description;
        }
    }
}
