using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Cache
{
    /// <summary>
    /// Per-object-type cache: the object type id becomes the region, so every key below is scoped
    /// to one business object.
    /// </summary>
    public class WarnObjectDataCache : AbstractAreaCache, IWarnObjectDataCache
    {
        public WarnObjectDataCache(Context ctx, string objectTypeId)
            : base(GetContextAreaCacheKey(ctx), objectTypeId)
        {
            // The base constructor has already run with the id by the time this check throws.
            // An empty id is allowed: ClearAllCache clears the whole area through it.
            if (objectTypeId == null)
            {
                throw new ArgumentException("the parameter objectTypeId is null");
            }
        }

        /// <summary>
        /// 尝试从缓存中获取单据是否启用预警
        /// </summary>
        /// <param name="isEnabledWarn"></param>
        /// <returns></returns>
        public bool TryGetIsEnabledWarn(out bool isEnabledWarn)
        {
            isEnabledWarn = false;
            string strCacheKey = GetIsEnabledWarnKey();
            object objCache = GetCache(strCacheKey);
            if (objCache == null)
            {
                return false;
            }

            isEnabledWarn = (bool)objCache;
            return true;
        }

        /// <summary>
        /// Unlike the Try form, a missing entry reads as disabled.
        /// </summary>
        public bool IsEnabledWarn()
        {
            string strCacheKey = GetIsEnabledWarnKey();
            object objCache = GetCache(strCacheKey);
            if (objCache == null)
            {
                return false;
            }

            return (bool)objCache;
        }

        /// <summary>
        /// 设置单据是否启用预警缓存
        /// </summary>
        /// <param name="isEnabledWarn"></param>
        public void SetIsEnabledWarn(bool isEnabledWarn)
        {
            string strCacheKey = GetIsEnabledWarnKey();
            SetCache(strCacheKey, isEnabledWarn);
        }

        /// <summary>
        /// 尝试从缓存中获取单据某个操作是否启用预警
        /// </summary>
        /// <param name="operactionCode"></param>
        /// <param name="isEnabledWarn"></param>
        /// <returns></returns>
        public bool TryGetIsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent, out bool isEnabledWarn)
        {
            isEnabledWarn = false;
            string strCacheKey = GetIsEnabledWarnKey(operactionCode + "_" + operationEvent);
            object objCache = GetCache(strCacheKey);
            if (objCache == null)
            {
                return false;
            }

            isEnabledWarn = (bool)objCache;
            return true;
        }

        public bool IsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent)
        {
            string strCacheKey = GetIsEnabledWarnKey(operactionCode + "_" + operationEvent);
            object objCache = GetCache(strCacheKey);
            // Missing entry reads as disabled, same as the whole-object flag.
            if (objCache == null)
            {
                return false;
            }

            return (bool)objCache;
        }

        /// <summary>
        /// 设置单据是某个操作否启用预警
        /// </summary>
        /// <param name="isEnabledWarn"></param>
        public void SetIsEnabledOnOpreaction(string operactionCode, WarnOperationEvent operationEvent, bool isEnabledWarn)
        {
            // The event is part of the key, so each event of this operation keeps its own flag.
            string strCacheKey = GetIsEnabledWarnKey(operactionCode + "_" + operationEvent);
            SetCache(strCacheKey, isEnabledWarn);
        }

        public List<RealTimeWarnRule> GetRules()
        {
            string strCacheKey = GetRulesKey();
            return GetCache<List<RealTimeWarnRule>>(strCacheKey);
        }
        
        public void SetRules(List<RealTimeWarnRule> rules)
        {
            string strCacheKey = GetRulesKey();
            SetCache(strCacheKey, rules);
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void Clear()
        {
            ClearRegaCache();
        }

        protected string GetIsEnabledWarnKey(string operactionCode)
        {
            // Operation keys look like "IsEnabledWarn_Save_Before"; the whole-object key is plain
            // "IsEnabledWarn", so they never collide.
            return string.Format("IsEnabledWarn_{0}", operactionCode);
        }

        protected string GetIsEnabledWarnKey()
        {
            return string.Format("IsEnabledWarn");
        }

        protected string GetRulesKey()
        {
            return string.Format("warnrule");
        }
    }
}
