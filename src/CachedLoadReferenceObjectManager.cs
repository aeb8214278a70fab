/*
 * Loads referenced data entities through the base manager and layers a shared entity cache over
 * it. GetTasks answers references from the cache, handing out either the cached instance or a
 * fresh DynamicObject copy depending on the type's CacheType, while Read puts entities just
 * fetched from the database into the cache. Both spawn a nested CachedLoadReferenceObjectManager
 * to load the references of the entities they handle, carrying over context, IsUseLocalCache and
 * ClearDirty. The DisableCache switch bypasses every cache step in both methods.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Drivers;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 基于缓存的数据实体引用对象管理者
    /// </summary>
    public sealed class CachedLoadReferenceObjectManager : LoadReferenceObjectManager
    {
        /// <summary>
        /// Context used to open DataEntityCacheManager instances and to build nested managers; the
        /// constructor rejects null.
        /// </summary>
        private Kingdee.BOS.Context _ctx;

        /// <summary>
        /// 是否使用本地缓存，默认为true
        /// </summary>
        public bool IsUseLocalCache
        {
            get;
            set;
        }

        /// <summary>
        /// 基于缓存的数据实体引用对象管理者实例构造器
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="dt">数据实体元数据</param>
        /// <param name="driver">数据库驱动</param>
        /// <param name="onlyDbProperty">是否只查询数据库支持属性</param>
        public CachedLoadReferenceObjectManager(Kingdee.BOS.Context ctx, IDataEntityType dt, IDbDriver driver, bool onlyDbProperty = false)
            : base(dt, driver, onlyDbProperty)
        {
            if (ctx == null)
            {
                throw new ArgumentNullException("ctx");
            }
            this._ctx = ctx;
            // Local caching stays on unless a caller turns it off after construction.
            this.IsUseLocalCache = true;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="oids"></param>
        /// <returns></returns>
        protected override System.Collections.IEnumerable Read(IDataEntityType dt, object[] oids)
        {
            // The database read happens first even with caching on; the cache is only written
            // afterwards.
            var dataEntities = base.Read(dt, oids); // 确保以oids顺序加载出数据
            if (Kingdee.BOS.Switches.DisableCache.Enabled)  // 关闭缓存
            {
                return dataEntities; // 禁用缓存
            }
            // Loads the references of the fresh entities; this nested manager always passes
            // onlyDbProperty false, unlike the one in GetTasks, which passes OnlyDbProperty on.
            CachedLoadReferenceObjectManager dbManager = new CachedLoadReferenceObjectManager(this._ctx, dt, this.DbDriver, false);
            dbManager.IsUseLocalCache = this.IsUseLocalCache;
            dbManager.ClearDirty = this.ClearDirty;
            dbManager.Load(DataManagerUtils.ToArray<object>(dataEntities));
            // With IsUseLocalCache false the references are still loaded, but nothing is put into
            // the cache.
            if (!this.IsUseLocalCache)
            {
                return dataEntities;
            }
            // 将Oid插入缓存
            ISimpleProperty primaryKey = dt.PrimaryKey;
            if (primaryKey == null)
            {
                return dataEntities;
            }
            // A type whose only property is its primary key has nothing to cache beyond the id
            // itself.
            if (dt.Properties.Count == 1 && dt.Properties[0].Name.Equals(primaryKey.Name))
            {
                return dataEntities; // 只有Oid一个属性
            }
            using (DataEntityCacheManager cm = new DataEntityCacheManager(this._ctx, dt))
            {
                // Gives up only when caching is disallowed and CacheType is exactly ResultCache;
                // other cache types still reach PutCache below.
                if (!cm.AllowedCache && dt.CacheType == DataEntityCacheType.ResultCache)
                {
                    return dataEntities; // 不允许缓存
                }
                foreach (object dataEntity in dataEntities)
                {
                    // For a dynamic type flagged both ResultCache and LocalCache, the cache
                    // receives a new DynamicObject with simple values copied and complex ones
                    // passed through OrmUtils.Clone, so the returned entity and the cached one are
                    // different instances.
                    if (dt is DynamicObjectType && dt.CacheType == (DataEntityCacheType.ResultCache | DataEntityCacheType.LocalCache))
                    {
                        DynamicObject newItem = new DynamicObject((DynamicObjectType)dt);
                        foreach (IDataEntityProperty property in dt.Properties)
                        {
                            var v = property.GetValue((DynamicObject)dataEntity);
                            if (property is ISimpleProperty)
                            {
                                property.SetValue(newItem, v);
                            }
                            else
                            {
                                property.SetValue(newItem, OrmUtils.Clone(v, ((IComplexProperty)property).ComplexPropertyType, false, false)); // 复杂属性
                            }
                        }
                        cm.PutCache(newItem);
                    }
                    else
                    {
                        // Any other type hands the loaded instance itself to PutCache.
                        cm.PutCache(dataEntity);
                    }
                }
            }
            return dataEntities;
        }

        /// <summary>
        /// 获取任务
        /// </summary>
        /// <param name="dataEntities"></param>
        /// <returns></returns>
        protected override ICollection<Kingdee.BOS.Orm.DataEntity.DataEntityReferenceList> GetTasks(object[] dataEntities)
        {
            // Reference lists are grouped by entity type; references answered from the cache below
            // get their DataEntity set, the rest stay without one here.
            var tasks = base.GetTasks(dataEntities);
            if (Kingdee.BOS.Switches.DisableCache.Enabled)  // 关闭缓存
            {
                return tasks; // 禁用缓存
            }
            foreach (DataEntityReferenceList refList in tasks)
            {
                using (DataEntityCacheManager cm = new DataEntityCacheManager(this._ctx, refList.DataEntityType))
                {
                    // 判断是否允许缓存，如果允许则尝试使用缓存
                    if (!cm.AllowedCache)
                    {
                        continue; // 不允许缓存
                    }
                    // 子实体需要读属性优化，且开启了子实体的缓存，由于主JOB以主键读取，并无其他属性，故而无需再查询缓存
                    if (refList.DataEntityType.Properties.Count == 1 && refList.DataEntityType.PrimaryKey != null && refList.DataEntityType.Properties[0].Name.Equals(refList.DataEntityType.PrimaryKey.Name))
                    {
                        // Such an entity would hold only the key the reference already carries, so
                        // a cache lookup gains nothing.
                        continue;
                    }
                    var forLoads = new Kingdee.BOS.Collections.Generic.ForWriteList<object>();
                    foreach (DataEntityReference reference in refList)
                    {
                        object entity;
                        if (cm.TryGetFromCache(reference.Oid, out entity))
                        {
                            // A cached DynamicObject whose property count differs from the current
                            // type is evicted and the reference left unset, e.g. a cached entry
                            // with 5 properties for a type that now has 6.
                            if (entity is DynamicObject && ((DynamicObject)entity).DynamicObjectType.Properties.Count != refList.DataEntityType.Properties.Count)
                            {
                                cm.RemoveCacheByPrimaryKey(reference.Oid); //属性缺失，删除该缓存
                            }
                            else
                            {
                                // 缓存中存在该实体
                                var direct = refList.DataEntityType.CacheType == DataEntityCacheType.ResultCache;
                                // With CacheType exactly ResultCache the cached instance itself is
                                // shared; with other flags a dynamic type gets a per-reference
                                // copy built as in Read, and a non-dynamic type gets nothing.
                                if (direct)
                                {
                                    reference.DataEntity = entity;
                                    forLoads.Add(entity);
                                }
                                else if (refList.DataEntityType is DynamicObjectType)
                                {
                                    var newItem = new DynamicObject((DynamicObjectType)refList.DataEntityType);
                                    foreach (IDataEntityProperty property in refList.DataEntityType.Properties)
                                    {
                                        var o = property.GetValue((DynamicObject)entity);
                                        if (property is ISimpleProperty)
                                        {
                                            property.SetValue(newItem, o);
                                        }
                                        else
                                        {
                                            property.SetValue(newItem, OrmUtils.Clone(o, ((IComplexProperty)property).ComplexPropertyType, false, false));
                                        }
                                    }
                                    reference.DataEntity = newItem;
                                    forLoads.Add(newItem);
                                }
                            }
                        }
                    }  // end foreach
                    // Entities served from the cache still need their own references resolved, so
                    // they are loaded together in one nested manager.
                    if (forLoads.Count > 0)
                    {
                        CachedLoadReferenceObjectManager manager = new CachedLoadReferenceObjectManager(this._ctx, refList.DataEntityType, this.DbDriver, base.OnlyDbProperty);
                        manager.IsUseLocalCache = this.IsUseLocalCache;
                        manager.ClearDirty = this.ClearDirty;
                        manager.Load(forLoads.ToArray());
                    }
                }
            }
            return tasks;
        }
    }
}
