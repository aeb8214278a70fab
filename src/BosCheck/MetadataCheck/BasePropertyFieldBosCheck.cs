/*
 * Scans the metadata of each checked bill or basic-data form for base property fields and records
 * problems with the settings that tie each one to a source field. For each form, Check runs three
 * sub-checks in a fixed order over the same array of fields: a blank control field key, a control
 * field key that names no field in the same business info, and a blank source display field name.
 * The two blank-value sub-checks each produce one result per form. The existence sub-check
 * produces one result per offending field. Cancellation is tested once per form, and an exception
 * in one form is logged without stopping the others.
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
    /// 基础资料属性字段检测
    /// </summary>
    public class BasePropertyFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 初始化 <see cref="BasePropertyFieldBosCheck"/> 类的新实例
        /// </summary>
        public BasePropertyFieldBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "基础资料属性字段检测",
                Desc = "检查基础资料属性字段是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 检测
        /// </summary>
        public override void Check()
        {
            // Base behaviour runs before any form is examined.
            base.Check();

            foreach (var formMetadata in CheckedObjects)
            {
                // Checked before each form; returning here keeps results already added for earlier
                // forms and skips the rest.
                if (IsCancellationRequested())
                {
                    return;
                }

                // Forms of any other model type are skipped without producing results.
                if (formMetadata.ModelTypeId == ModelType.ModelType_Bill ||
                    formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var formId = formMetadata.BusinessInfo.GetForm().Id;
                        var basePropertyFields = formMetadata.BusinessInfo.GetFieldList()
                            .OfType<BasePropertyField>()
                            .ToArray();

                        if (basePropertyFields.IsEmpty())
                        {
                            // A form with no base property fields gets no result at all, not even
                            // a passing one.
                            continue;
                        }

                        // 检测【基础资料字段】属性是否为空
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【基础资料字段】属性是否为空", "00215132030032220", SubSystemType.FORM)
                        };
                        // All fields with a blank key go into one Error result; for example, two
                        // such fields yield a single result that covers both.
                        var errorFields = basePropertyFields
                            .Where(o => o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        if (!errorFields.IsEmpty())
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【基础资料字段】属性为空，将导致运行时基础资料属性字段无法正常显示数据，" +
                                    "请核查后修复：\r\n{0}。", "00215132030032543", SubSystemType.FORM), GetFieldDisplayName(errorFields));
                        }
                        // Added whether or not any field failed; when none did, the result carries
                        // only the form and sub-item name.
                        AddCheckResult(result);

                        // 检测【基础资料字段】属性指定的字段是否存在
                        errorFields = basePropertyFields
                            .Where(o => !o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        // Here the array holds fields with a key set, which are the candidates for
                        // the lookup, not fields already known to be wrong.
                        foreach (var field in errorFields)
                        {
                            // A key naming no field in this form's business info yields its own
                            // Error result, citing both the field and the missing key.
                            if (formMetadata.BusinessInfo.GetField(field.ControlFieldKey) == null)
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = formId,
                                    CheckSubItemName = ResManager.LoadKDString("检查【基础资料字段】属性指定的字段是否存在", "00215132030032546", SubSystemType.FORM),
                                    CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                                    CheckResult = string.Format(ResManager.LoadKDString("{0}的【基础资料字段】属性指定的字段【{1}】在当前" +
                                            "业务对象中不存在，将导致运行时基础资料属性字段无法正常显示数据，请核查后修复。",
                                            "00215132030032615", SubSystemType.FORM),
                                        GetFieldDisplayName(field), field.ControlFieldKey)
                                };
                                AddCheckResult(result);
                            }
                        }

                        // 检查【关联基础资料字段名】属性是否为空
                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联基础资料字段名】属性是否为空", "00215132030032222", SubSystemType.FORM)
                        };
                        errorFields = basePropertyFields
                            .Where(o => o.SrcDisplayFieldName.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        if (!errorFields.IsEmpty())
                        {
                            // This sub-check reports only Info, unlike the Error level of the two
                            // control key sub-checks.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Info;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【关联基础资料字段名】属性为空，可能会导致运行时的基础资料数" +
                                    "据显示错误，请核查后修复：\r\n{0}。", "00215132030032545", SubSystemType.FORM),
                                GetFieldDisplayName(errorFields));
                        }
                        AddCheckResult(result);
                    }
                    catch (Exception ex)
                    {
                        // Logging the exception ends work on this form only; the loop moves on to
                        // the next one.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
