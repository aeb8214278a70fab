/*
 * Finds unit quantity fields on bill and basic-data forms whose link to a unit field is missing or
 * broken. For each checked form, Check first records one result for fields with a blank control
 * field key, a Warning when any exist. It then adds an Error for each field whose key names no
 * field in the form's business info. Forms of other model types, and forms with no such fields,
 * produce no results; cancellation is checked once per form and stops the whole run.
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
    /// 基本单位数量字段检测
    /// </summary>
    public class BaseQtyFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 初始化 <see cref="BaseQtyFieldBosCheck"/> 类的新实例
        /// </summary>
        public BaseQtyFieldBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "基本单位数量字段检测",
                Desc = "检查基本单位数量字段是否存在设计缺陷"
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
                // Returning keeps results from earlier forms and leaves later forms unchecked.
                if (IsCancellationRequested())
                {
                    return;
                }

                if (formMetadata.ModelTypeId == ModelType.ModelType_Bill ||
                    formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var formId = formMetadata.BusinessInfo.GetForm().Id;
                        var fields = formMetadata.BusinessInfo.GetFieldList()
                            .OfType<BaseQtyField>()
                            .ToArray();

                        // Skipping here means a form without these fields contributes no result,
                        // passing or failing.
                        if (fields.IsEmpty())
                        {
                            continue;
                        }

                        // 检查【关联单位】属性是否为空
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联单位】属性是否为空", "00215132030032290", SubSystemType.FORM)
                        };
                        // A blank key is rated Warning, not Error; a key that is set but does not
                        // resolve is rated Error below.
                        var errorFields = fields
                            .Where(o => o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        if (!errorFields.IsEmpty())
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【关联单位】属性为空，与单位相关的单位换算，精度，舍入" +
                                    "类型等功能将无法正常使用，请核查后修复：\r\n{0}。", "00215132030032568", SubSystemType.FORM), GetFieldDisplayName(errorFields));
                        }
                        // Recorded even when errorFields is empty, in which case only the form and
                        // sub-item name are set.
                        AddCheckResult(result);

                        // 检测【关联单位】属性指定的字段是否存在
                        errorFields = fields
                            .Where(o => !o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace())
                            .ToArray();
                        // The loop runs over fields whose key is set; blank keys were already
                        // reported above and are not looked up.
                        foreach (var field in errorFields)
                        {
                            // For example, a key of F_UNIT with no F_UNIT field in this business
                            // info adds one Error naming the field and F_UNIT.
                            if (formMetadata.BusinessInfo.GetField(field.ControlFieldKey) == null)
                            {
                                result = new BosCheckResult
                                {
                                    CheckObject = formId,
                                    CheckSubItemName = ResManager.LoadKDString("检查【关联单位】属性指定的字段是否存在", "00215132030032616", SubSystemType.FORM),
                                    CheckResultType = BosCheckInfo.BosCheckResultType.Error,
                                    CheckResult = string.Format(ResManager.LoadKDString("{0}的【关联单位】属性指定的字段【{1}】在当前业务对象中不存在" +
                                            "，与单位相关的单位换算，精度，舍入类型等功能将无法正常使用，请核查后修复。",
                                            "00215132030032617", SubSystemType.FORM),
                                        GetFieldDisplayName(field), field.ControlFieldKey)
                                };
                                AddCheckResult(result);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the loop continues with the next form, so
                        // one bad form does not abort the check.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
