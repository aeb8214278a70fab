/*
 * A thin layer over CacheUtil in which every method forwards straight to the matching CacheUtil
 * call. Entries are addressed by area, region and key. The overloads that take a Context use
 * ctx.DBId as the area. That area differs from the DBId-plus-IsMultiOrg key used by
 * AbstractAreaCache, so the two kinds of call do not reach the same entries.
 */
using Kingdee.BOS.Util;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Cache
{
    public abstract class AbstractCache
    {
        public virtual object GetCache(string area, string region, string strCacheKey)
        {
            return CacheUtil.GetCache(area, region, strCacheKey);
        }

        public virtual object GetCache(Context ctx, string region, string strCacheKey)
        {
            // The Context overloads dereference ctx, so a null context throws
            // NullReferenceException here.
            return CacheUtil.GetCache(ctx.DBId, region, strCacheKey);
        }

        public virtual void SetCache(Context ctx, string region, string strCacheKey, object obj)
        {
            CacheUtil.SetCache(ctx.DBId, region, strCacheKey, obj);
        }

        public virtual void SetCache(string area, string region, string strCacheKey, object obj)
        {
            CacheUtil.SetCache(area, region, strCacheKey, obj);
        }

        /// <summary>
        /// 清除单据数据库所有缓存
        /// </summary>
        /// <param name="ctx"></param>
        public virtual void ClearCache(Context ctx)
        {
            // This clears by database id only. Entries stored under an area key from
            // GetContextAreaCacheKey are outside this area.
            CacheUtil.ClearCache(ctx.DBId, string.Empty);
        }

        /// <summary>
        /// 清理区域缓存
        /// </summary>
        /// <param name="area"></param>
        public virtual void ClearAreaCache(string area)
        {
            CacheUtil.ClearCache(area, string.Empty);
        }

        /// <summary>
        /// 清理区域下的某个region缓存
        /// </summary>
        /// <param name="area"></param>
        /// <param name="region"></param>
        public virtual void ClearCache(string area, string region)
        {
            CacheUtil.ClearCache(area, region);
        }


        public virtual void ClearCache(string area, string region, string key)
        {
            // This removes one entry, leaving the rest of the region as it was.
            CacheUtil.ClearCache(area, region, key);
        }
    }
}
