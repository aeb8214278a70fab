// Stand-in for the platform's Kingdee.BOS.Orm.Metadata.DataEntity.DataEntityCacheType: how loaded entities of a type are cached.
using System;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    [Flags]
    public enum DataEntityCacheType
    {
        None = 0,
        Local = 1,
        ResultCache = 2,
        LocalCache = 4
    }
}
