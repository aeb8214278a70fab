/*
 * Loads the table of Chinese characters and their acronyms for a database, and caches the whole
 * result so that later calls skip the query.
 */
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.App.Core.Acronym
{
    /// <summary>
    /// 缩略词服务
    /// </summary>
    public class AcronymService:IAcronymService
    {
        /// <summary>
        /// 获取不常用字符集
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetUncommonCharacter(Context ctx)
        {
            string CacheKey = "BOS_UNCOMMONCHARACTER";
            // The cache entry is scoped by the database id and this type's namespace, so each
            // database keeps its own copy.
            DynamicObjectCollection col = CacheUtil.GetCache(ctx.DBId, GetType().Namespace, CacheKey) as DynamicObjectCollection;
            if (col != null)
            {
                return col;
            }
            string sql = " SELECT FCHINESE,FACRONYM FROM T_BAS_ACRONYM ";
            col = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text);
            // A null result is not cached, so the next call queries again; an empty collection is
            // cached like any other.
            if (col != null)
            {
                CacheUtil.SetCache(ctx.DBId, GetType().Namespace, CacheKey, col);
            }
            return col;
        }
    }
}
