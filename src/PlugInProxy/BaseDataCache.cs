/*
 * Remembers, for each referenced base data object type, which filtered queries have already run
 * and which object ids they returned, so a repeated query can reload by id instead of evaluating
 * the filter again. Load finds the list for the field's referenced type and compares the request
 * against each stored BDObjectsWithFilter with EqualsQueryParam. It then either reloads the
 * remembered ids or runs the full query and records it. Each list is capped, and Clear drops
 * everything at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    /// <summary>
    /// 基础资料缓存，负责缓存基础资料引用数据
    /// </summary>
    internal class BaseDataCache
    {
        #region safe control

        /// <summary>
        /// Once a type's list holds this many entries, the oldest ones are dropped before a new
        /// entry is added.
        /// </summary>
        const int _maxCacheCount = 50;
        /// <summary>
        /// Number of entries removed from the front when the cap is reached: at 50 entries, indexes
        /// 0 to 9 are removed, leaving 40, and the new entry makes 41.
        /// </summary>
        const int _removeCacheCount = 10;

        #endregion

        #region fields

        /// <summary>
        /// Maps each referenced object type to its remembered queries, kept in insertion order so
        /// the front of each list holds the oldest.
        /// </summary>
        Dictionary<DynamicObjectType, List<BDObjectsWithFilter>> _dctBDDataCache = new Dictionary<DynamicObjectType, List<BDObjectsWithFilter>>();

        #endregion

        #region public methods

        public void Clear()
        {
            this._dctBDDataCache = new Dictionary<DynamicObjectType, List<BDObjectsWithFilter>>();
        }

        /// <summary>
        /// 加载基础资料数据
        /// </summary>
        public DynamicObject[] Load(Context context, BaseDataField field, QueryBuilderParemeter loadParam)
        {
            DynamicObject[] result = null;
            List<BDObjectsWithFilter> queryParamList = null;

            //拿出对应动态对象的
            if (!this._dctBDDataCache.TryGetValue(field.RefFormDynamicObjectType, out queryParamList))
            {
                queryParamList = new List<BDObjectsWithFilter>(_maxCacheCount);
                this._dctBDDataCache.Add(field.RefFormDynamicObjectType, queryParamList);
            }
            //是否有匹配的结果集
            BDObjectsWithFilter findItem = queryParamList.FirstOrDefault(item => item.EqualsQueryParam(context, loadParam));
            var viewService = new ViewService();
            if (findItem != null)
            {
                // On a hit only the remembered ids are loaded, so the filter is not evaluated
                // again.
                result = viewService.LoadFromCache(context, findItem.Ids, field.RefFormDynamicObjectType);
            }
            else
            {
                result = viewService.LoadFromCache(context, field.RefFormDynamicObjectType, loadParam);
                findItem = new BDObjectsWithFilter(loadParam, result);
                if (queryParamList.Count >= _maxCacheCount)
                {
                    // Eviction runs before the add, so the list never grows past the cap.
                    queryParamList.RemoveRange(0, _removeCacheCount);
                }
                queryParamList.Add(findItem);
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// One remembered query: the settings that decide whether a later query counts as the same one,
    /// plus the ids it returned.
    /// </summary>
    internal class BDObjectsWithFilter
    {
        public string Filter { get; set; }
        public List<long> IsolationOrgList { get; set; }
        public bool IsShowApproved { get; set; }
        public bool IsShowUsed { get; set; }
        public object[] Ids { get; set; }

        public BDObjectsWithFilter(QueryBuilderParemeter queryParam, DynamicObject[] dynamicObjs)
        {
            // Stores the value of each loaded object's first property; the cache-hit path in Load
            // passes these to LoadFromCache as the ids to reload.
            Ids = dynamicObjs.Select(p => p[0]).ToArray();
            this.Filter = queryParam.FilterClauseWihtKey;
            this.IsShowApproved = queryParam.IsShowApproved;
            this.IsShowUsed = queryParam.IsShowUsed;
            this.IsolationOrgList = queryParam.IsolationOrgList;
        }

        public bool EqualsQueryParam(Context ctx, QueryBuilderParemeter queryParam)
        {
            if (queryParam.IsShowApproved != this.IsShowApproved)
                return false;

            if (queryParam.IsShowUsed != this.IsShowUsed)
                return false;

            // Filter text is compared without regard to case.
            if (!StringUtils.EqualsIgnoreCase(queryParam.FilterClauseWihtKey, this.Filter))
                return false;

            if (!this.EqualsIsolationOrg(ctx, this.IsolationOrgList, queryParam.IsolationOrgList))
                return false;

            return true;
        }

        /// <summary>
        /// 查询条件的隔离组织是否存在不同
        /// </summary>
        private bool EqualsIsolationOrg(Context ctx, List<long> cachedOrgList, List<long> queryOrgList)
        {
            // Both lists are built locally, so substituting the current organization never
            // modifies the stored list or the incoming one.
            List<long> cachedOrgIds = new List<long>();
            List<long> queryOrgIds = new List<long>();

            #region 如果两个值都是空的，在查询时是默认看当前组织的数据。

            // A null or empty list stands for the current organization, so an empty stored list
            // matches a query that names only the current organization explicitly; with no current
            // organization the list stays empty.
            if (cachedOrgList == null
                || cachedOrgList.Count == 0)
            {
                if(ctx.CurrentOrganizationInfo != null)
                {
                    cachedOrgIds.Add(ctx.CurrentOrganizationInfo.ID);
                }                
            }
            else
            {
                cachedOrgIds.AddRange(cachedOrgList);
            }

            if (queryOrgList == null
                || queryOrgList.Count == 0)
            {
                if(ctx.CurrentOrganizationInfo != null)
                {
                    queryOrgIds.Add(ctx.CurrentOrganizationInfo.ID);
                }               
            }
            else
            {
                queryOrgIds.AddRange(queryOrgList);
            }

            #endregion

            // The two loops test containment in both directions, so order and duplicates are
            // ignored: [1, 2] equals [2, 1, 1], while [1, 2] and [1] differ because 2 is missing
            // from the second.
            foreach (var item in cachedOrgIds)
            {
                if (!queryOrgIds.Contains(item))
                {
                    return false;
                }
            }

            foreach (var item in queryOrgIds)
            {
                if (!cachedOrgIds.Contains(item))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
