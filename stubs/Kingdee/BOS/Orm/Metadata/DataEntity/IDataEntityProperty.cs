// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.IDataEntityProperty: a property of a data entity type.
using System;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IDataEntityProperty
    {
        string Name { get; }

        string Alias { get; }

        Type PropertyType { get; }

        int Ordinal { get; }

        bool IsReadOnly { get; }

        object GetValue(object dataEntity);

        object GetValueFast(object dataEntity);

        void SetValue(object dataEntity, object value);
    }
}
