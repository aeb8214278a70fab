/*
 * Answers whether real-time warnings are on for an object type, and for one operation and event on
 * it. Answers come from a per-object WarnObjectDataCache; on a miss, GetObjectEnableStateToCache
 * reads the warning rules once, marks the object enabled or disabled and records every operation
 * code and event the rules name as enabled. Operation codes are upper-cased both when stored and
 * when looked up, so matching ignores case. An operation not found in the cache is stored as
 * disabled, so the next call for it is answered from the cache.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.App.Core.RealTimeWarn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS;
using Kingdee.BOS.Core.RealTimeWarn;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Core.RealTimeWarn.Cache;
using Kingdee.BOS.App.Core.RealTimeWarn.MQ;

namespace Kingdee.BOS.App.Core.RealTimeWarn
{
    public class WarnController : IWarnController
    {
       /** 
        * @brief 是否启用预警
        * @ctx 上下文
        * @strObjectTypeId 单据型号
        */
        public bool IsEnabledWarn(Context ctx, string strObjectTypeId)
        {
            WarnObjectDataCache objectCache = new WarnObjectDataCache(ctx, strObjectTypeId);
            bool enableObjectWarn = false;//当前实体是否启用预警

            if (objectCache.TryGetIsEnabledWarn(out enableObjectWarn))
            {
                return enableObjectWarn;
            }

            // A cache miss loads the rules and fills the cache, including the operation entries
            // used by the overload below.
            enableObjectWarn = this.GetObjectEnableStateToCache(ctx, strObjectTypeId, objectCache);

            return enableObjectWarn;
        }

        /** 
         * @brief 是否启用预警
         * @ctx 上下文
         * @strObjectTypeId 单据型号
         * @operationCode 操作名称
         */
        public bool IsEnabledWarn(Context ctx, string strObjectTypeId, string operationCode, WarnOperationEvent operationEvent=WarnOperationEvent.After)
        {
            WarnObjectDataCache objectCache = new WarnObjectDataCache(ctx, strObjectTypeId);
            bool enableObjectWarn = false;//当前实体是否启用预警

            // A cached object state is not returned here; the operation lookup below decides. Only
            // a fresh load that finds no rules returns early.
            if (!objectCache.TryGetIsEnabledWarn(out enableObjectWarn))
            {
                enableObjectWarn = this.GetObjectEnableStateToCache(ctx, strObjectTypeId, objectCache);
                if (!enableObjectWarn)
                {
                    return false;
                }
            }

            // With no operation code there is nothing to match, so the answer is false.
            if (StringUtils.IsEmpty(operationCode))
            {
                return false;
            }

            bool enableObjectOperation = false;
            if (objectCache.TryGetIsEnabledOnOpreaction(operationCode.ToUpperInvariant(), operationEvent,out enableObjectOperation))
            {
                return enableObjectOperation;
            }

            // Caches the miss as false for this operation and event, so later calls for it skip
            // the rule reader.
            objectCache.SetIsEnabledOnOpreaction(operationCode.ToUpperInvariant(), operationEvent, false);

            return false;
        }

        /// <summary>
        /// Sets the cached object state in every path, so after one call the cache answers for this
        /// object type.
        /// </summary>
        protected bool GetObjectEnableStateToCache(Context ctx, string strObjectTypeId, WarnObjectDataCache cache)
        {
            App.Core.RealTimeWarn.Reader.WarnRuleReader warnRuleReader = new App.Core.RealTimeWarn.Reader.WarnRuleReader(ctx);

            // Without the solution table no rules can exist, so the object is cached as disabled
            // before the reader is queried.
            if (!DBUtils.IsExistTable(ctx, "T_BAS_RTIMEWARNSOLUTION"))
            {
                cache.SetIsEnabledWarn(false);
                return false;
            }

            List<RealTimeWarnRule> settingRules = warnRuleReader.GetSettingRules(strObjectTypeId);

            if (ListUtils.IsEmpty(settingRules))
            {
                cache.SetIsEnabledWarn(false);
                return false;
            }

            // Each non-empty operation code of each rule is cached as enabled for that rule's
            // event; the same code under another event stays uncached.
            foreach (var setting in settingRules)
            {
                if (!ListUtils.IsEmpty(setting.OperationCodes))
                {
                    foreach (var operactionCode in setting.OperationCodes)
                    {
                        if (!StringUtils.IsEmpty(operactionCode))
                        {
                            cache.SetIsEnabledOnOpreaction(operactionCode.ToUpperInvariant(), setting.OperationEvent, true);
                        }
                    }
                }
            }

            // The object counts as enabled once any rule exists, even if none of the rules names
            // an operation.
            cache.SetIsEnabledWarn(true);

            return true;
        }


       
    }

    /// <summary>
    /// A message item holding one row's warning data with the object type id and operation code it
    /// came from.
    /// </summary>
    public class WarnMQMessageItem: MessageItem
    {
        public RLWarnData WarnData { get; set; }
        public string ObjeTypeId { get; set; }
        public string OperactionCode { get; set; }
    }
}
