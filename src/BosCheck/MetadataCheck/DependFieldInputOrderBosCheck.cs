/*
 * Flags fields that are entered no later than the field that controls them in the same entity.
 * Check walks every bill or basic-data form, then every non-proxy field. It compares Tabindex
 * against the field's ControlField and, outside the standard edition, against the organisation
 * field named by a base-data field's OrgFieldKey. Each violation becomes its own error result
 * through CreateCheckResult. A field can therefore produce two results on one form.
 */
using System;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.BosCheck;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 检查依赖字段录入顺序
    /// </summary>
    public class DependFieldInputOrderBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数，必须定义CheckItem属性。
        /// </summary>
        public DependFieldInputOrderBosCheck()
        {
            // The base class uses CheckItem to name and describe this check, so it is set before
            // Check runs.
            base.CheckItem = new BosCheckInfo
            {
                Name = "检查依赖字段录入顺序",
                Desc = "检查依赖字段录入顺序是否正确"
            };
        }

        /// <summary>
        /// 在Check方法中，利用AddCheckResult方法添加检查结果，
        /// 出现异常时利用AddLog方法来记录错误日志。
        /// </summary>
        public override void Check()
        {
            // Runs the base class's shared setup before any form is examined.
            base.Check();
            // 检查：字段的控制字段、基础资料字段的组织字段的录入顺序

            // 待检查的单据类型
            foreach (FormMetadata item in CheckedObjects)
            {
                // Cancellation is polled once per form, so a form already being scanned is
                // finished before the loop stops.
                if (IsCancellationRequested())
                {
                    // 检查被取消
                    return;
                }

                // 只检查普通单据和打印模板
                if (item.ModelTypeId == ModelType.ModelType_Bill
                    || item.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    // An exception on one form is logged and the loop moves on to the next form,
                    // so one bad form does not stop the rest.
                    try
                    {
                        var formId = item.BusinessInfo.GetForm().Id;
                        var fields = item.BusinessInfo.GetFieldList();
                        // 检查字段的录入顺序
                        foreach (var field in fields)
                        {
                            // Proxy fields are skipped for both the control-field rule and the
                            // organisation-field rule.
                            if (field is ProxyField)
                            {
                                // 无需检查代理字段
                                continue;
                            }
                            // A control field in another entity is not compared, because tab order
                            // is only meaningful inside one entity.
                            if (field.ControlField != null
                                && field.EntityKey == field.ControlField.EntityKey)
                            {
                                // 获取控制字段
                                var controlField = field.ControlField;
                                // Equal indexes also fail: a control field at Tabindex 5 and a
                                // dependent field at Tabindex 5 give an error, and only a field at
                                // 6 or more passes.
                                if (controlField.Tabindex >= field.Tabindex)
                                {
                                    // 控制字段的录入顺序大于等于字段的录入顺序
                                    CreateCheckResult(formId, field, controlField);
                                }
                            }
                            // 检查基础资料字段的录入顺序
                            if (field is BaseDataField && !CheckContext.Context.IsStandardEdition())
                            {
                                // This rule applies only when the context is not the standard
                                // edition.
                                var orgField = ((BaseDataField)field).OrgFieldKey;
                                if (!string.IsNullOrEmpty(orgField))
                                {
                                    // An org key that names no field on this form returns null and
                                    // is skipped instead of being reported.
                                    var orgControlField = item.BusinessInfo.GetField(orgField);
                                    // Uses the same same-entity and greater-or-equal rule as the
                                    // control-field comparison, so equal indexes are reported here
                                    // too.
                                    if (orgControlField != null
                                        && field.EntityKey == orgControlField.EntityKey
                                        && orgControlField.Tabindex >= field.Tabindex)
                                    {
                                        // 组织字段的录入顺序大于等于基础资料字段的录入顺序
                                        CreateCheckResult(formId, field, orgControlField);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AddLog(ex);
                    }
                }
            }
        }

        /// <summary>
        /// 创建检查结果
        /// </summary>
        /// <param name="formId">表单标识</param>
        /// <param name="field">当前字段</param>
        /// <param name="controlField">控制字段</param>
        private void CreateCheckResult(string formId, Field field, Field controlField)
        {
            // Each call adds one separate result keyed by the form id, so several bad fields give
            // several entries rather than one combined message.
            var result = new BosCheckResult
            {
                CheckObject = formId,
                CheckSubItemName = ResManager.LoadKDString("检查依赖字段录入顺序是否正确", "00215132030032351", SubSystemType.BOS)
            };
            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
            // The message text names the second field as the control field, also when it is the
            // organisation field from the base-data rule.
            result.CheckResult = string.Format(ResManager.LoadKDString("字段[{0}]的录入顺序应大于其控制字段[{1}]的录入顺序，因为错误的录入顺序可能会导致已经录入数据的字段的值被清空，进而引发校验异常，单据保存失败等问题，请核查后修复。", "00215132030032627", SubSystemType.BOS), GetFieldDisplayName(field), GetFieldDisplayName(controlField));
            AddCheckResult(result);
        }
    }
}
