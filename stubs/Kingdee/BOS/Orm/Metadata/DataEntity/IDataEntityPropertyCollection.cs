// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.IDataEntityPropertyCollection: the properties of a type.
using System.Collections;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IDataEntityPropertyCollection : IEnumerable
    {
        int Count { get; }

        IDataEntityProperty this[int index] { get; }

        IDataEntityProperty this[string name] { get; }

        bool ContainsKey(string name);

        bool Contains(string name);

        bool TryGetValue(string name, out IDataEntityProperty property);
    }
}
