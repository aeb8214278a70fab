// Stand-in for the platform's Kingdee.BOS.Util.DynamicObjectUtils: tests on the properties of a data entity.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Util
{
    public static class DynamicObjectUtils
    {
        public static bool Contains(DynamicObject dataEntity, string propertyName)
        {
            return dataEntity != null && propertyName != null && dataEntity.DynamicObjectType.Properties.ContainsKey(propertyName);
        }
    }
}
