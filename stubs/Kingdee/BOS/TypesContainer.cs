// Stand-in for the platform's Kingdee.BOS.TypesContainer: finds types by their assembly-qualified names and remembers them.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS
{
    public static class TypesContainer
    {
        private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>(StringComparer.Ordinal);

        // Null when the type cannot be found.
        public static Type GetOrRegister(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return null;
            }
            Type type;
            if (_types.TryGetValue(typeName, out type))
            {
                return type;
            }
            type = Type.GetType(typeName.Trim(), false);
            if (type != null)
            {
                _types[typeName] = type;
            }
            return type;
        }

        public static T CreateInstance<T>(string typeName)
        {
            Type type = GetOrRegister(typeName);
            if (type == null)
            {
                throw new TypeLoadException("Type not found: " + typeName);
            }
            return (T)Activator.CreateInstance(type);
        }
    }
}
