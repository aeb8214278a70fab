/*
 * Wraps the cache calls of AbstractCache so that every read, write and clear uses one fixed area
 * and one fixed region chosen at construction. Callers only supply the item key. Subclasses
 * usually build the area from GetContextAreaCacheKey, which gives one cache area for each database
 * and multi-org setting.
 */
using Kingdee.BOS.Util;
using System;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Cache
{
    public class AbstractAreaCache : AbstractCache
    {
        public virtual string Area { get; set; }

        protected virtual string Region { get; set; }

        public AbstractAreaCache(string area, string region)
        {
            Area = area;
            // The region is prefixed with the runtime type's full name. Two subclasses that pass
            // the same region string therefore still get separate regions.
            Region = this.GetType().FullName + "_" + region;
        }

        public virtual object GetCache(string strCacheKey)
        {
            return base.GetCache(Area, Region, strCacheKey);
        }

        public virtual T GetCache<T>(string strCacheKey) where T : class
        {
            // The as cast yields null both when nothing is stored under the key and when the
            // stored object is not a T.
            return base.GetCache(Area, Region, strCacheKey) as T;
        }

        public virtual void SetCache(string strCacheKey, object obj)
        {
            base.SetCache(Area, Region, strCacheKey, obj);
        }

        public virtual void ClearCache(string key)
        {
            base.ClearCache(Area, Region, key);
        }

        /// <summary>
        /// 清除Area下某个Region的所有缓存
        /// </summary>
        public virtual void ClearRegaCache()
        {
            // This clears only this cache's region. Other regions in the same area keep their
            // entries.
            base.ClearCache(Area, Region);
        }

        /// <summary>
        /// 清除Area的缓存
        /// </summary>
        public virtual void ClearCache()
        {
            // This clears the whole area, which includes the regions of every other cache object
            // built on the same area key.
            base.ClearAreaCache(Area);
        }

        /// <summary>
        /// ctx.DBId+ctx.IsMultiOrg
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static string GetContextAreaCacheKey(Context ctx)
        {
            if (ctx == null)
            {
                throw new ArgumentNullException("the parameter 'ctx' is null");
            }

            // The area key joins DBId and IsMultiOrg with no separator. For example, DBId "db1"
            // with IsMultiOrg true gives "db1True".
            return string.Format("{0}{1}", ctx.DBId, ctx.IsMultiOrg);
        }

    }
}
