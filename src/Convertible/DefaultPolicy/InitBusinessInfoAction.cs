/*
 * Loads the full metadata of the rule's source and target forms and publishes their BusinessInfo
 * objects together with the configured source entry and sub-entry keys for later steps. Context
 * and Rule must be set before Do. The form Ids come from the rule itself, or from the rule's Path
 * when the rule leaves them blank. EntryUpperLimitValue is declared as both input and output but
 * Do does not change it, so it passes through as received.
 */
using System.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;
namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 初始化业务对象信息
    /// </summary>
    public sealed class InitBusinessInfoAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {

        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 转换规则
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }

        /// <summary>
        /// 源单
        /// </summary>
        [OutputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 目标单
        /// </summary>
        [OutputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        /// <summary>
        /// 源分录
        /// </summary>
        [OutputProperty]
        public string SourceEntryKey { get; set; }
        /// <summary>
        /// 源子分录
        /// </summary>
        [OutputProperty]
        public string SourceSubEntryKey { get; set; }

        /// <summary>
        /// 分录行数有误的上限值
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public int EntryUpperLimitValue { get; set; }

        public override void Do()
        {
            // A single reader loads both forms within the same context.
            MetadataXmlReader reader = new MetadataXmlReader(Context);

            string sid = Rule.SourceFormId;
            string tid = Rule.TargetFormId;

            // The rule's own form Ids take priority; the Path values are used only when those are
            // null or whitespace.
            if (string.IsNullOrWhiteSpace(sid))
                sid = Rule.Path.SourceFormId;

            if (string.IsNullOrWhiteSpace(tid))
                tid = Rule.Path.TargetFormId;

            // 源表单
            FormMetadata sourceMeta = (FormMetadata)reader.Load(sid, true, true);
            // The loaded object is cast to FormMetadata, so the Id has to name a form; any other
            // metadata type makes the cast throw.
            SourceBusinessInfo = sourceMeta.BusinessInfo;

            // 目标表单
            FormMetadata targetMeta = (FormMetadata)reader.Load(tid, true, true);
            TargetBusinessInfo = targetMeta.BusinessInfo;
            // Both keys are copied from the policy configuration rather than from the rule, so
            // they are not checked against the loaded forms here.
            SourceEntryKey = Configuration.SourceEntryKey;
            SourceSubEntryKey = Configuration.SourceSubEntryKey;
        }
    }
}
