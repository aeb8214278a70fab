/*
 * Wraps a KCache manager so that entities of one data entity type can be cached and looked up by
 * primary key. The constructor derives three strings from the type and context: a key prefix,
 * which is the extend name or type name; the upper-cased table name, which serves as the cache
 * manager region; and the context's DB cache key, which serves as the area. Each entry is stored
 * under prefix plus primary key and is tagged with both the primary key and the prefix, so it can
 * be dropped one key at a time or for the whole type. Serial cache managers hold string forms
 * produced by OrmUtils, while others hold the object. Every removal also sends a Remove notice
 * through BusinessDataService. Dispose releases the manager and should be the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 实体对象(单据，基础资料)的缓存管理器。
    /// </summary>
    public sealed class DataEntityCacheManager : IDisposable
    {
        /// <summary>
        /// 是否允许缓存
        /// </summary>
        public bool AllowedCache { get { return _allowedCache; } }
        private Context _ctx;
        private IKCacheManager _kcmger;
        private IDataEntityType _dt;
        /// <summary>
        /// Key prefix and type-wide tag, for example "BD_Foo"; the entry for pk 100 is then keyed
        /// "BD_Foo100".
        /// </summary>
        private string _region;
        /// <summary>
        /// Upper-cased table name; it selects the cache manager region and is the name checked
        /// against the static exclusion list.
        /// </summary>
        private string _kcmgerRegion;
        private string _kcmgerArea;
        /// <summary>
        /// Starts true and is recomputed in the constructor; when false, reads always miss and puts
        /// do nothing.
        /// </summary>
        private bool _allowedCache = true;

        // 静态不缓存列表
        private static CacheObjectExcluded _cacheObjectExcluded;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="dt"></param>
        public DataEntityCacheManager(Context ctx, IDataEntityType dt)
            : this(ctx, dt, true)
        {
        }
        /// <summary>
        /// Validates dt, then its primary key, then ctx, in that order, before any cache state is
        /// built.
        /// </summary>
        [Obsolete("此构造函数已不推荐外部使用")]
        public DataEntityCacheManager(Context ctx, IDataEntityType dt, bool useLocalCache)
        {
            if (dt == null)
            {
                throw new ArgumentNullException("dt");
            }

            if (dt.PrimaryKey == null)
            {
                throw new ArgumentNullException(ResManager.LoadKDString("实体缺乏主键，无法缓存处理。", "002002030007753", SubSystemType.BOS));
            }

            if (ctx == null)
            {
                throw new ArgumentNullException("ctx");
            }

            // Prefix and region are computed once per instance, and every later key and tag
            // depends on them.
            _region = GetRegionKey(dt);
            _kcmgerRegion = GetTableName(dt);
            _kcmgerArea = ctx.GetDBCacheKey();
            // The exclusion list is static, so it is created by the first instance and reused by
            // all later instances.
            if (_cacheObjectExcluded == null)
            {
                _cacheObjectExcluded = new CacheObjectExcluded();
            }

            // Caching is off when the type disables it or its table is excluded; for example, a
            // type whose table is t_wf_assign becomes T_WF_ASSIGN, which is in the list, so the
            // result is false.
            _allowedCache = !dt.IsDisableCache && _cacheObjectExcluded.AllowedCache(_kcmgerRegion);
            // The manager is obtained even when caching is disallowed, so the removal methods,
            // which do not check _allowedCache, still work.
            _kcmger = KCacheManagerFactory.Instance.GetCacheManager(_kcmgerRegion, _kcmgerArea, false);
            _ctx = ctx;
            _dt = dt;
        }

        /// <summary>
        /// 根据主键值从缓存获取实体对象
        /// </summary>
        /// <param name="pk">主键对象</param>
        /// <returns></returns>
        public bool TryGetFromCache(object pk, out object dataEntity)
        {
            if (!_allowedCache)
            {
                dataEntity = null;
                return false;
            }
            // A null pk, or one whose string is empty, is treated as a miss without touching the
            // cache.
            var pkString = pk == null ? null : pk.ToString();
            if (!string.IsNullOrEmpty(pkString))
            {
                // Serial managers store strings, so a hit is rebuilt into an entity with
                // OrmUtils.StringToDataEntity using this type.
                if (_kcmger.IsSerial)
                {
                    var strObj = _kcmger.Get<string>(_region + pkString);
                    {
                        // A missing or empty stored string counts as a miss.
                        if (!string.IsNullOrEmpty(strObj))
                        {
                            dataEntity = OrmUtils.StringToDataEntity(_dt, strObj);
                            return true;
                        }
                    }
                }
                else
                {
                    var tmpObj = _kcmger.Get(_region + pkString);
                    if (tmpObj != null)
                    {
                        dataEntity = tmpObj;
                        return true;
                    }
                }

            }
            dataEntity = null;
            return false;
        }

        /// <summary>
        /// 从缓存中删除对象
        /// </summary>
        /// <param name="pk">主键对象</param>
        public void RemoveCacheByPrimaryKey(object pk)
        {
            // A null pk becomes "", which RemoveCacheUseTag ignores, so nothing is removed and no
            // notice is sent.
            var pkStr = pk == null ? "" : pk.ToString();
            RemoveCacheUseTag(pkStr);
        }
        /// <summary>
        /// 从缓存中删除对象
        /// </summary>
        /// <param name="keys">主键集合（数据包State：Modify，WFStatus：APPROVED才能使用，会把数据进行批量删除，其他情况容易引起系统误删）</param>
        public void RemoveCacheByPrimaryKeys(List<string> keys)
        {
            // Unlike the single-key path, this one does not filter empty keys; every entry
            // carrying any of the tags is removed locally before the notice goes out.
            _kcmger.RemoveByTags(keys, GetBy.Tag);

            BusinessDataService bizSvc = new BusinessDataService();
            bizSvc.NoticeMcToUpdateCache(new UpdateCacheObject()
            {
                Area = _kcmgerArea,
                Region = _kcmgerRegion,
                ByTags = keys,
                UpdateType = UpdateCacheType.Remove
            });//通知mq删除缓存。
        }

        /// <summary>
        /// Removes every local entry tagged with pkString, then sends the same area, region and tag
        /// as a Remove request through NoticeMcToUpdateCache.
        /// </summary>
        private void RemoveCacheUseTag(string pkString)
        {
            if (string.IsNullOrEmpty(pkString))
            {
                return;
            }

            _kcmger.RemoveByTags(new List<string>() { pkString }, GetBy.Tag);

            BusinessDataService bizSvc = new BusinessDataService();
            bizSvc.NoticeMcToUpdateCache(new UpdateCacheObject()
            {
                Area = _kcmgerArea,
                Region = _kcmgerRegion,
                ByTags = new List<string>() { pkString },
                UpdateType = UpdateCacheType.Remove
            });//通知mq删除缓存。
        }

        /// <summary>
        /// 从缓存中移除实体对象。
        /// </summary>
        public void RemoveCacheByDt()
        {
            // PutCache tags each entry with _region as well as its pk, so removing by the _region
            // tag drops every cached entity of this type at once.
            RemoveCacheUseTag(_region);
        }

        /// <summary>
        /// 放入对象缓存
        /// </summary>
        /// <param name="dataEntity">实体数据包</param>
        public void PutCache(object dataEntity)
        {
            // A null entity, or a type whose caching is disallowed, is silently not stored.
            if (dataEntity == null || !_allowedCache)
            {
                return;
            }
            // The pk is read from the entity through the type's primary key property; an empty pk
            // is skipped because its key would collide with the bare prefix.
            var pk = _dt.PrimaryKey.GetValue(dataEntity);
            var pkString = pk == null ? null : pk.ToString();
            if (string.IsNullOrEmpty(pkString))
            {
                return;
            }

            if (_kcmger.IsSerial)
            {
                // Both tags are attached, so RemoveCacheByPrimaryKey, which uses the pk tag, and
                // RemoveCacheByDt, which uses the prefix tag, can each find this entry.
                _kcmger.Set<string>(_region + pkString, OrmUtils.DataEntityToString(_dt, dataEntity).ToString(), new List<string>() { pkString, _region });
            }
            else
            {
                _kcmger.Put(_region + pkString, dataEntity, new List<string>() { pkString, _region });
            }
        }


        /// <summary>
        /// 获取应用程序缓存区域中缓存的键。
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static string GetRegionKey(IDataEntityType dt)
        {
            string regionKey = "";
            // Dynamic types use their ExtendName as the prefix, and all other types use Name.
            if (dt is DynamicObjectType)
            {
                regionKey = ((DynamicObjectType)dt).ExtendName.ToString();
            }
            else
            {
                regionKey = dt.Name;
            }

            return regionKey;
        }

        /// <summary>
        /// 获取业务对象的表名
        /// </summary>
        private static string GetTableName(IDataEntityType dt)
        {
            if (dt == null)
            {
                throw new ArgumentNullException("dt");
            }
            // The first DataEntityTypeAttribute supplies the table name through a non-blank Alias;
            // for example, Name "Foo" with Alias "t_bd_foo" yields "T_BD_FOO", and with no alias
            // the result is "FOO".
            DataEntityTypeAttribute dynamicFormMetadataAttribute = ((ICustomAttributeProvider)dt).GetCustomAttributes(false).Where(prop => prop is DataEntityTypeAttribute).FirstOrDefault() as DataEntityTypeAttribute;
            string tableName = dt.Name;
            if (dynamicFormMetadataAttribute != null && !string.IsNullOrWhiteSpace(dynamicFormMetadataAttribute.Alias))
            {
                tableName = dynamicFormMetadataAttribute.Alias;
            }
            return tableName.ToUpperInvariant();
        }

        /// <summary>
        /// 进行与释放或重置非托管资源关联的应用程序定义的任务。
        /// </summary>
        public void Dispose()
        {
            // The field is nulled so that a second Dispose does nothing.
            if (_kcmger != null)
            {
                _kcmger.Dispose();
                _kcmger = null;
            }
        }
    }
}
