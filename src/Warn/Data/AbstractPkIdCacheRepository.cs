/*
 * Generic key cache layered over the data-table repository. Derived classes supply CreatePKIds to
 * pull a batch of keys of type T from the database. CreateCachePKIds stores one such batch in
 * IdCaches, and CreatePKId hands keys out of that list, front first. A caller that knows how many
 * rows it will add should call CreateCachePKIds first; otherwise each CreatePKId costs a separate
 * one-key database request. The PKTypeIs* properties report whether T is string, int or long,
 * computing each answer once per instance.
 */
using Kingdee.BOS.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Warn.Data
{
    public abstract class AbstractPkIdCacheRepository<T> : AbstractDataTableRepository
    {
        public AbstractPkIdCacheRepository(Context ctx)
            : base(ctx)
        {

        }

        private bool? _PKTypeIsString;
        /// <summary>
        /// 主键类型是字符
        /// </summary>
        protected virtual bool PKTypeIsString
        {
            get
            {
                // Computed on first read only; T cannot change for an instance, so the cached
                // answer stays valid.
                if (!_PKTypeIsString.HasValue)
                {
                    _PKTypeIsString = typeof(string) == typeof(T);
                }
                return _PKTypeIsString.Value;
            }
        }
        private bool? _PKTypeIsInt;
        /// <summary>
        /// 主键类型是Int
        /// </summary>
        protected virtual bool PKTypeIsInt
        {
            get
            {
                if (!_PKTypeIsInt.HasValue)
                {
                    _PKTypeIsInt = typeof(int) == typeof(T);
                }
                return _PKTypeIsInt.Value;
            }
        }
        private bool? _PKTypeIsInt64;
        /// <summary>
        /// 主键类型是Int64
        /// </summary>
        protected virtual bool PKTypeIsInt64
        {
            get
            {
                if (!_PKTypeIsInt64.HasValue)
                {
                    _PKTypeIsInt64 = typeof(long) == typeof(T);
                }
                return _PKTypeIsInt64.Value;
            }
        }


        /// <summary>
        /// 主键缓存列表
        /// </summary>
        protected List<T> IdCaches;

        /// <summary>
        /// 未创建的ID缓存的个数
        /// </summary>
        protected int UnCreateIdCachCount;

        /// <summary>
        /// 最大缓存主键数量
        /// </summary>
        protected virtual int MAX_CACHEID_COUNT
        {
            get
            {
                // Default batch limit. An app setting named MAX_CACHEID_COUNT replaces it only
                // when the setting parses as an int, so "50" gives 50 while "abc" keeps 20; the
                // setting is read again on every access.
                int maxCacheCount = 20; // 生成底层的IDs数量20个
                //在Web.config里面进行配置  
                if (KDConfiguration.Current.GetAppSettingItemValue("MAX_CACHEID_COUNT") != null)
                {
                    int value = 0;
                    if (int.TryParse(KDConfiguration.Current.GetAppSettingItemValue("MAX_CACHEID_COUNT"), out value))
                    {
                        maxCacheCount = value;
                    }
                }
                return maxCacheCount;
            }
        }

        protected override object CreatePKId()
        {
            if ((IdCaches == null) || (IdCaches.Count < 0))
            {
                if (this.UnCreateIdCachCount > 0)
                {
                    CreateCachePKIds(this.UnCreateIdCachCount);
                }
            }
            // A cached key is removed from the front of the list, so it is issued only once; a
            // null or empty cache falls through to fetching a single key.
            if (((IdCaches != null) && (IdCaches.Count > 0)))
            {
                T Id = IdCaches[0];
                IdCaches.RemoveAt(0);
                return Id;
            }
            return this.CreatePKIds(1)[0];
        }

        /// <summary>
        /// 创建主键列表数据
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public abstract List<T> CreatePKIds(int count);

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="count"></param>
        public virtual void CreateCachePKIds(int count)
        {
            int actualcount = count;
            // Requests above the limit are clipped: 45 with a limit of 20 records 25 in
            // UnCreateIdCachCount and fetches 20, and the returned list replaces IdCaches.
            if (count > this.MAX_CACHEID_COUNT)
            {
                this.UnCreateIdCachCount = count - this.MAX_CACHEID_COUNT;
                actualcount = MAX_CACHEID_COUNT;
            }

            IdCaches = this.CreatePKIds(actualcount);
        }
    }
}
