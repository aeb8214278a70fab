/*
 * Holds a fixed set of table and view names whose entities must not be cached.
 * DataEntityCacheManager asks it once per instance whether its upper-cased table name is allowed.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.Utils
{
    /// <summary>
    /// 不支持缓存或者不推荐缓存的实体
    /// </summary>
    internal class CacheObjectExcluded
    {
        /// <summary>
        /// Ordinal case-insensitive comparison means "t_wf_assign" and "T_WF_ASSIGN" are treated as
        /// the same name.
        /// </summary>
        private HashSet<string> _exculdedObject = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public CacheObjectExcluded()
        {
            _exculdedObject.Add("V_BD_OVERDISLOTVIEW");
            _exculdedObject.Add("V_BD_OVERASERIALVIEW");
            _exculdedObject.Add("V_SUB_REQORDERMIRROR");
            _exculdedObject.Add("V_PRD_MOMIRROR");
            _exculdedObject.Add("V_QM_IIIVRELATED");

            // 工作流相关表，不缓存
            _exculdedObject.Add("T_BF_INSTANCE");
            _exculdedObject.Add("T_WF_ACTINST");
            _exculdedObject.Add("T_WF_ASSIGN");
        }

        /// <summary>
        /// 判断表是否允许缓存
        /// </summary>
        /// <param name="region">表名</param>
        /// <returns>是否允许缓存</returns>
        public bool AllowedCache(string region)
        {
            // Any name in the set is refused, and every other name, including an empty one, is
            // allowed.
            if (_exculdedObject.Contains(region))
            {
                return false;
            }

            return true;
        }
    }
}
