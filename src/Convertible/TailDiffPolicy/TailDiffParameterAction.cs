/*
 * Prepares tail-difference consumption before source rows are queried. Do first checks that the
 * policy is enabled and that the FEnableTailDiff system parameter is on; if either check fails,
 * IsEnableTailDiff becomes false and nothing else changes. It then adds the source tail and factor
 * fields of each valid field map to the query's select items. If at least one map is valid, it
 * also adds the valid base-factor source fields. Each added field is recorded in DicFieldAlias so
 * it is selected only once. Finally, the policy's IsEnabled flag is overwritten with whether any
 * valid field map was found.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Convertible.TailDiffPolicy
{
    /// <summary>
    /// 尾差耗用参数处理：检查是否开启尾差耗用，并把尾差、因子字段加入源单查询
    /// </summary>
    public sealed class TailDiffParameterAction : ConvertLogicalUnit<ConvertTailDiffPolicyElement>
    {
        /// <summary>
        /// 操作上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源单对应的业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标单对应的业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 下推目标单的主业务组织ID
        /// </summary>
        [InputProperty]
        public long TargetMainOrgID { get; set; }

        /// <summary>
        /// 事件代理对象
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 数据字段别名，Key：字段Key，Value：别名
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        /// <summary>
        /// 源单查询对象
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        /// <summary>
        /// 尾差配置可用标记
        /// </summary>
        [OutputProperty]
        public Boolean IsEnableTailDiff { get; set; }

        /// <summary>
        /// 业务逻辑实现
        /// </summary>
        public override void Do()
        {
            // Set to true first; each of the two early exits below sets it back to false.
            this.IsEnableTailDiff = true;
            if (!this.Configuration.IsEnabled)
            {
                this.IsEnableTailDiff = false;
                return;
            }
            // Reads FEnableTailDiff from BF_SystemParameter. The value is converted with false as
            // the fallback, so a value that does not convert to true turns the feature off.
            object value = SystemParameterService.GetParamterValue(this.Context, 0L, 0L, "BF_SystemParameter",
                         "FEnableTailDiff", 0L);

            if (!ObjectUtils.Object2Bool(value, false))
            {
                this.IsEnableTailDiff = false;
                return;
            }

            // Becomes true once any field map passes ValidFactorConfig. It gates the base-factor
            // pass and is written back to the policy at the end.
            bool bEnable = false;

            #region 获取尾差字段 & 因子字段
            foreach (var tailFieldMap in this.Configuration.FieldMaps)
            {
                if (TailDiffHelper.ValidFactorConfig(tailFieldMap))
                {
                    var sTailField = this.SourceBusinessInfo.GetField(tailFieldMap.SourceTailFieldKey);

                    // A key with no matching source field is skipped. A field already present in
                    // DicFieldAlias is not selected a second time.
                    if (sTailField != null 
                        && !this.DicFieldAlias.ContainsKey(sTailField.Key))
                    {
                        this.QueryBuilderParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(sTailField.Key));
                        // Registering the key here stops a later map that uses the same tail or
                        // factor field from adding it again.
                        this.DicFieldAlias[sTailField.Key] = sTailField.Key;
                    }

                    var sFactorField = this.SourceBusinessInfo.GetField(tailFieldMap.SourceFactorFieldKey);

                    if (sFactorField != null
                        && !this.DicFieldAlias.ContainsKey(sFactorField.Key))
                    {
                        this.QueryBuilderParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(sFactorField.Key));
                        this.DicFieldAlias[sFactorField.Key] = sFactorField.Key;
                    }
                    // Set even when both fields were missing or already selected, because only the
                    // config check decides it.
                    bEnable = true;
                }
            }
            #endregion

            #region 获取基础因子
            // Base factors are fetched only when at least one valid field map exists; otherwise
            // this pass adds nothing to the query.
            if (bEnable)
            {
                foreach (var baseFatctorMap in this.Configuration.BaseFieldMaps)
                {
                    if (TailDiffHelper.ValidBaseFatctorConfig(baseFatctorMap))
                    {
                        // Base-factor fields share DicFieldAlias with the tail and factor fields,
                        // so a field used in both roles is selected once.
                        var sTailField = this.SourceBusinessInfo.GetField(baseFatctorMap.SourceFieldKey);

                        if (sTailField != null 
                            && !this.DicFieldAlias.ContainsKey(sTailField.Key))
                        {
                            this.QueryBuilderParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(sTailField.Key));
                            this.DicFieldAlias[sTailField.Key] = sTailField.Key;
                        }
                    }
                }
            }
            #endregion
            // With no valid field map, the policy is disabled here, while IsEnableTailDiff keeps
            // the true value set at the start.
            this.Configuration.IsEnabled = bEnable;
        }
    }
}
