/*
 * Caches real-time warning rules and enable flags for one database context. The area comes from
 * the context, and the region is this class's full name plus CACHE_REGION. Keys are built from the
 * business object type id, so every object type shares one region and Clear drops all of them
 * together.
 */
using Kingdee.BOS.Util;
using Kingdee.BOS;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.RealTimeWarn.Cache
{
     /// <summary>
    /// 实时预警缓存
    /// </summary>
    public class RealTimeWarnRuleCache : AbstractAreaCache
    {
        public const string CACHE_REGION = "RealTimeWarnRuleCache";

        /// <summary>
        /// GetContextAreaCacheKey runs before the base constructor, so a null ctx throws
        /// ArgumentNullException before any field is set.
        /// </summary>
        public RealTimeWarnRuleCache(Context ctx) : base(GetContextAreaCacheKey(ctx), CACHE_REGION)
        {
        }

        /// <summary>
        /// 根据业务对象判断是否启用预警
        /// </summary>
        /// <param name="strObjectTypeId"></param>
        /// <param name="operactionCode">变更类型</param>
        /// <returns></returns>
        public bool IsEnableWarn(string strObjectTypeId, string operactionCode)
        {
            // The key holds both object type and operation code. For example, ids "A" and "Save"
            // give "IsEnabledWarn_A_Save".
            string strCacheKey = string.Format("IsEnabledWarn_{0}_{1}", strObjectTypeId, operactionCode);
            object objCache = GetCache(strCacheKey);
            if (objCache == null)
            {
                // A missing entry reads as not enabled. This class gives no way to tell it apart
                // from a stored false.
                return false;
            }

            // The unboxing cast throws InvalidCastException if the entry holds anything other than
            // a bool.
            return (bool)objCache;
        }

        /// <summary>
        /// 根据业务对象获取预警规则
        /// </summary>
        /// <param name="strObjectTypeId"></param>
        /// <returns></returns>
        public List<RealTimeWarnRule> GetRules(string strObjectTypeId)
        {
            string strCacheKey = GetRulesKey(strObjectTypeId);
            // This returns null when no rules are cached for the type, so callers must handle null
            // as well as an empty list.
            return GetCache<List<RealTimeWarnRule>>(strCacheKey);
        }

        /// <summary>
        /// 根据业务对象设置预警规则
        /// </summary>
        /// <param name="strObjectTypeId"></param>
        /// <param name="rules"></param>
        public void SetRules(string strObjectTypeId, List<RealTimeWarnRule> rules)
        {
            string strCacheKey = GetRulesKey(strObjectTypeId);
            SetCache(strCacheKey, rules);
        }

        private string GetRulesKey(string strObjectTypeId)
        {
            // Rule keys take the form "warnrule_" plus the type id, which keeps them apart from
            // the IsEnabledWarn keys in the same region.
            return string.Format("warnrule_{0}", strObjectTypeId);
        }

        /// <summary>
        /// 清除数据库对应的缓存区域
        /// </summary>
        public void Clear()
        { 
            // This clears only this class's region within the context area.
            ClearRegaCache();
        }
    }
}
