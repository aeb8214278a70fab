/*
 * Checks that decimal fields on bill and basic-data forms which name a field to summarize into
 * point at a field that exists in the same form. Only fields with a non-blank summary link are
 * examined, and each dangling link produces its own Error result. A form where every link resolves
 * records no result for this check.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 小数字段检测
    /// </summary>
    public class DecimalFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 初始化 <see cref="DecimalFieldBosCheck"/> 类的新实例
        /// </summary>
        public DecimalFieldBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "小数字段检测",
                Desc = "检查小数字段是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            base.Check();

            foreach (var formMetadata in CheckedObjects)
            {
                // Polled once per form; returning ends the check with earlier results kept.
                if (IsCancellationRequested())
                {
                    return;
                }

                // Other model types are passed over.
                if (formMetadata.ModelTypeId == ModelType.ModelType_Bill ||
                    formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var formId = formMetadata.BusinessInfo.GetForm().Id;
                        var fields = formMetadata.BusinessInfo.GetFieldList()
                            .OfType<DecimalField>()
                            .ToArray();

                        if (fields.IsEmpty())
                        {
                            continue;
                        }

                        // 检测【汇总至上级字段】属性指定的字段是否存在
                        var errorFields = fields
                            .Where(o => !o.SummaryLinkField.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        foreach (var field in errorFields)
                        {
                            // For example, a field whose SummaryLinkField names a key absent from
                            // this business info yields one Error citing the field and that key.
                            if (formMetadata.BusinessInfo.GetField(field.SummaryLinkField) == null)
                            {
                                var result = new BosCheckResult
                                {
                                    CheckObject = formId,
                                    CheckSubItemName = ResManager.LoadKDString("检查【汇总至上级字段】属性指定的字段是否存在", "00215132030032608", SubSystemType.FORM),
                                    CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                                    CheckResult = string.Format(ResManager.LoadKDString("{0}的【汇总至上级字段】属性指定的字段【{1}】在当前" +
                                            "业务对象中不存在，会导致运行时该汇总设置无效，请核查后修复。",
                                            "00215132030032609", SubSystemType.FORM),
                                        GetFieldDisplayName(field), field.SummaryLinkField)
                                };
                                // Results are added only inside this branch, so a form with no
                                // dangling links adds nothing.
                                AddCheckResult(result);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged so the remaining forms are still checked.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
