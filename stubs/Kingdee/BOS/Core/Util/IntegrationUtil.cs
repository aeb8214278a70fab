// Stand-in for the platform's Kingdee.BOS.Core.Util.IntegrationUtil: the names of the columns an integrated bill adds to each entity.
using Kingdee.BOS.Core.Metadata.EntityElement;

namespace Kingdee.BOS.Core.Util
{
    public static class IntegrationUtil
    {
        // A column of the source bill kept on the entity: the prefix followed by the entity's key.
        public static string GetSrcFieldName(string prefix, Entity entity)
        {
            return prefix + entity.Key;
        }

        // The column holding the key the entity's row got when saved in the target bill.
        public static string GetTargetFieldName(Entity entity)
        {
            return "FTargetPKId_" + entity.Key;
        }
    }
}
