// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.IDataEntityType: the type of a data entity.
using System.Collections.Generic;
using System.Reflection;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public interface IDataEntityType : IMetadata, ICustomAttributeProvider
    {
        IDataEntityPropertyCollection Properties { get; }

        ISimpleProperty PrimaryKey { get; }

        DataEntityCacheType CacheType { get; }

        bool IsDisableCache { get; }

        object CreateInstance();

        void SetDirty(object dataEntity, bool value);

        IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity);

        IEnumerable<IDataEntityProperty> GetDirtyProperties(object dataEntity, bool includehasDefault);
    }
}
