/*
 * Builds grouping keys for one-to-one conversion. The head key ignores the policy's configured
 * grouping fields, and the entry and sub-entry keys are the source primary-key fields. It then
 * raises the same before-group-by plug-in event and makes the same GetGroupingsResult call as the
 * field-based action. Unlike that action, the keys are not dot-replaced before the plug-in sees
 * them. The caller fills the input properties before Do, and GroupingData holds the result
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.ServiceArgs;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.App.Core.Convertible;
namespace Kingdee.BOS.App.Core.Convertible.GroupByPolicy
{
    /// <summary>
    /// 1:1分组
    /// </summary>
    public sealed class GroupByOneToOneAction : ConvertLogicalUnit<ConvertGroupByPolicyElement>
    {

        [InputProperty]
        public DynamicObjectCollection SourceData
        { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo
        { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo
        { get; set; }

        [InputProperty]
        public string SourceEntryKey
        { get; set; }

        [InputProperty]
        public string SourceSubEntryKey
        { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy
        { get; set; }

        [OutputProperty]
        public IEnumerable<Object> GroupingData
        { get; set; }

        public override string Name
        {
            get { return "GroupingAction"; }
        }


        [InputProperty]
        public int EntryUpperLimitValue { get; set; }


        [InputProperty]
        public Kingdee.BOS.Context Context { get; set; }
        public override void Do()
        {
            string headGroupKey = GetHeadGroupKey();
            // Entry rows are keyed by their own primary-key field, so rows keep distinct keys
            // unless the plug-in replaces this key.
            string entryGroupKey = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceEntryKey);
            // SourceSubEntryKey is passed as given. Nothing falls back to the entry key the way
            // the field-based action does.
            string subEntryGroupKey = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceSubEntryKey);
            BeforeGroupByEventArgs args = new BeforeGroupByEventArgs(SourceData,
                SourceBusinessInfo, Configuration.GroupByMode, headGroupKey, entryGroupKey, subEntryGroupKey);
            // Keys and rows returned by the plug-in replace the computed ones, with no further
            // processing.
            this.EventProxy.FireOnBeforeGroupBy(args);
            SourceData = args.SourceData;
            headGroupKey = args.HeadGroupKey;
            entryGroupKey = args.EntryGroupKey;
            subEntryGroupKey = args.SubEntryGroupKey;

            // This is the source entry's primary-key field, the same value as entryGroupKey before
            // the plug-in ran.
            string targetEntryPkFieldName = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceEntryKey);
            var groupings = ConvertGroupByPolicy.GetGroupingsResult(SourceData,
                       headGroupKey, entryGroupKey, subEntryGroupKey, EntryUpperLimitValue, Context,
                       TargetBusinessInfo.GetForm().Id, targetEntryPkFieldName);

            GroupingData = groupings;
        }

        /// <summary>
        /// 获取单据头分组键
        /// </summary>
        /// <returns></returns>
        private string GetHeadGroupKey()
        {
            // Always starts from the source form's primary-key field. For example, "FID" plus a
            // main-org mapping from "FStockOrgId" gives "FID,FStockOrgId".
            string groupKey = SourceBusinessInfo.GetForm().PkFieldName;
            OrgField orgNumberField = null;
            // 默认转换
            DefaultConvertPolicyElement defaultPolicy = Configuration.Rule.Policies.FirstOrDefault(t => t is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
            FieldMapElement mainOrgMapping = ConvertHelper.GetMainOrgMap(TargetBusinessInfo, defaultPolicy, out orgNumberField); // 组织字段映射
            // Without a usable main-org mapping to the target, only the primary-key field groups
            // the heads.
            if (orgNumberField == null || mainOrgMapping == null || string.IsNullOrWhiteSpace(mainOrgMapping.SourceFieldKey))
            {
                return groupKey;
            }
            return groupKey + "," + mainOrgMapping.SourceFieldKey;
        }        
    }

}
