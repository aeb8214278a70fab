/*
 * Builds comma-separated grouping keys for the head, entry and sub-entry levels of a conversion
 * from the grouping policy's configured fields, lets a plug-in adjust the keys and the source
 * rows, then passes everything to ConvertGroupByPolicy.GetGroupingsResult and stores the result in
 * GroupingData. The caller fills the [InputProperty] members before calling Do. Do reads
 * Configuration, SourceBusinessInfo, TargetBusinessInfo and the entry keys through the three
 * private key builders. Each built key has its dots replaced before the plug-in sees it.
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
    public sealed class GroupByFieldAction : ConvertLogicalUnit<ConvertGroupByPolicyElement>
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
            // The same name is returned by the formula and one-to-one grouping actions.
            get { return "GroupingAction"; }
        }


        [InputProperty]
        public Kingdee.BOS.Context Context { get; set; }


        /// <summary>
        /// Passed unchanged to GetGroupingsResult as the entry limit.
        /// </summary>
        [InputProperty]
        public int EntryUpperLimitValue { get; set; }

        public override void Do()
        {
            // A key such as "FMaterialId.FNumber,FID" becomes "FMaterialId_FNumber,FID" here,
            // before any plug-in code runs.
            string headGroupKey = ReplacePointToUnderLine(GetHeadGroupKey());
            string entryGroupKey = ReplacePointToUnderLine(GetEntryGroupKey());
            string subEntryGroupKey = ReplacePointToUnderLine(GetSubEntryGroupKey());
            BeforeGroupByEventArgs args = new BeforeGroupByEventArgs(SourceData,
                SourceBusinessInfo, Configuration.GroupByMode, headGroupKey, entryGroupKey, subEntryGroupKey);
            // The plug-in may replace the source rows and any of the three keys. Whatever it
            // returns is used as is, with no second dot replacement.
            this.EventProxy.FireOnBeforeGroupBy(args);
            SourceData = args.SourceData;
            headGroupKey = args.HeadGroupKey;
            entryGroupKey = args.EntryGroupKey;
            subEntryGroupKey = args.SubEntryGroupKey;

            // Taken from the source business info with SourceEntryKey, so it names the source
            // entry's primary-key field. It is passed together with the target form id.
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
            // An empty GroupByField falls back to the source form's primary-key field, so heads
            // are then keyed by bill identity.
            string groupKey = Configuration.GroupByField;
            if (string.IsNullOrEmpty(groupKey))
            {
                groupKey = SourceBusinessInfo.GetForm().PkFieldName;
            }

            OrgField orgNumberField = null;
            // 默认转换
            DefaultConvertPolicyElement defaultPolicy = Configuration.Rule.Policies.FirstOrDefault(t => t is DefaultConvertPolicyElement) as DefaultConvertPolicyElement;
            // The main-organization source field is appended only when the default policy maps the
            // target's main org field from a non-blank source key. For example, "FID" with a
            // mapping from "FSaleOrgId" gives "FID,FSaleOrgId".
            FieldMapElement mainOrgMapping = ConvertHelper.GetMainOrgMap(TargetBusinessInfo, defaultPolicy, out orgNumberField); // 组织字段映射
            if (orgNumberField == null || mainOrgMapping == null || string.IsNullOrWhiteSpace(mainOrgMapping.SourceFieldKey))
            {
                return groupKey;
            }
            return groupKey + "," + mainOrgMapping.SourceFieldKey;
        }

        /// <summary>
        /// 获取单据体分组键
        /// </summary>
        /// <returns></returns>
        private string GetEntryGroupKey()
        {
            string groupKey = Configuration.GroupByField2;
            if (!string.IsNullOrWhiteSpace(groupKey))
            {
                // A configured entry key is extended with the source entry's business-flow field
                // key, if that entry has one.
                var bflowField = GetSourceBFlowField();
                if (bflowField != null)
                {
                    groupKey = groupKey + "," + bflowField.Key;
                }
            }
            // Without a configured entry key, the source entry's primary-key field is used.
            if (string.IsNullOrEmpty(groupKey))
            {
                groupKey = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceEntryKey);
            }

            return groupKey;
        }

        /// <summary>
        /// 获取子单据体分组键
        /// </summary>
        /// <returns></returns>
        private string GetSubEntryGroupKey()
        {
            // A configured sub-entry key is returned unchanged. Otherwise the sub-entry's primary
            // key is used, or the entry's primary key when no sub-entry key is given.
            string groupKey = Configuration.GroupByField3;
            if (!string.IsNullOrWhiteSpace(groupKey))
            {
                return groupKey;
            }

            if (!string.IsNullOrWhiteSpace(SourceSubEntryKey))
            {
                groupKey = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceSubEntryKey);
            }
            else
            {
                groupKey = ConvertHelper.GetEntityPkFieldName(SourceBusinessInfo, SourceEntryKey);
            }
            return groupKey;
        }

        private BusinessFlowField GetSourceBFlowField()
        {
            // Returns null when SourceEntryKey names no entity. Otherwise it returns the first
            // BusinessFlowField among that entity's fields, or null if there is none.
            Entity entity = SourceBusinessInfo.GetEntity(SourceEntryKey);
            if (entity == null)
            {
                return null;
            }
            BusinessFlowField bflowField = entity.Fields.FirstOrDefault(item => item is BusinessFlowField) as BusinessFlowField;
            return bflowField;
        }


        /// <summary>
        /// 替换分组键，"." 带来报错 分组分单:分录数只有一行时 分组键格式错误{ a1d3119 } 此处将."替换成"_"
        /// </summary>
        /// <param name="groupKey"></param>
        /// <returns></returns>
        private string ReplacePointToUnderLine(string groupKey)
        {
            return groupKey.Replace('.', '_'); ;
        }
    }

}
