/*
 * Checks single-select assistant-data fields on bill and basic-data forms for design faults that
 * would break them at run time, and reports each finding through the inherited AddCheckResult.
 * Check calls the base Check first, then walks the checked form metadata in order, stopping before
 * the next form once cancellation is requested. For each form that has such fields it adds one
 * result for fields with a blank lookup type. It then adds one error for each field whose parent
 * control key names no field on that form. An exception on one form is logged, and checking moves
 * on to the next form.
 */
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    public class AssistantFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// Sets the fixed name and description of this check item. Only the per-result sub-item
        /// texts are loaded as localized resources.
        /// </summary>
        public AssistantFieldBosCheck()
        {
            this.CheckItem = new BosCheckInfo
            {
                Name = "单选辅助资料字段检测",
                Desc = "检查单选辅助资料字段是否存在设计缺陷"
            };
        }

        public override void Check()
        {
            base.Check();
            foreach (FormMetadata formMetadata in base.CheckedObjects)
            {
                if (!base.IsCancellationRequested())
                {
                    if (formMetadata.ModelTypeId == ModelType.ModelType_Bill || formMetadata.ModelTypeId == ModelType.ModelType_BasicData)
                    {
                        try
                        {
                            string id = formMetadata.BusinessInfo.GetForm().Id;
                            // Comparing the runtime type's simple name keeps only fields whose
                            // class is exactly AssistantField, so derived field classes are left
                            // out, unlike OfType.
                            AssistantField[] assistantFields = (from o in formMetadata.BusinessInfo.GetFieldList()
                                                      where o.GetType().Name == typeof(AssistantField).Name
                                                      select o).Cast<AssistantField>().ToArray<AssistantField>();
                            // A form with no such fields adds no results at all, not even the
                            // lookup-type result.
                            if (!ListUtils.IsEmpty<AssistantField>(assistantFields))
                            {
                                // 检查字段是否设置辅助类型
                                BosCheckResult bosCheckResult = new BosCheckResult
                                {
                                    CheckObject = id,
                                    CheckSubItemName = ResManager.LoadKDString("检查【辅助资料类型】属性是否为空", "00215132030032208", SubSystemType.WEB, new object[0])
                                };
                                AssistantField[] matchedFields = (from o in assistantFields
                                                           where ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.LookUpObjectID)
                                                           select o).ToArray<AssistantField>();
                                if (!ListUtils.IsEmpty<AssistantField>(matchedFields))
                                {
                                    bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.ERROR;
                                    bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【辅助资料类型】属性为空，会导致运行时无数据可用，请核查后修复：\r\n{0}。", "00215132030032514", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(matchedFields));
                                }
                                // The lookup-type result is added whether or not any field failed;
                                // when none failed, only its check object and sub-item name are
                                // set here.
                                base.AddCheckResult(bosCheckResult);

                                //检查【上级辅助资料】属性指定的字段是否存在
                                matchedFields = (from o in assistantFields
                                          where !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)
                                          select o).ToArray<AssistantField>();
                                // Each missing key gets its own ERROR result. For example, if
                                // fields A and B name keys F1 and F2 and only F2 exists on the
                                // form, one result is added, for A and F1.
                                foreach (AssistantField assistantField in matchedFields)
                                {
                                    if (formMetadata.BusinessInfo.GetField(assistantField.ControlFieldKey) == null)
                                    {
                                        bosCheckResult = new BosCheckResult
                                        {
                                            CheckObject = id,
                                            CheckSubItemName = ResManager.LoadKDString("检查【上级辅助资料】属性指定的字段是否存在", "00215132030032516", SubSystemType.WEB, new object[0])
                                        };
                                        bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.ERROR;
                                        bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的上级辅助资料字段【{1}】在当前业务对象中不存在，会导致运行时辅助资料数据范围控制失效，请核查后修复。", "00215132030032551", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(assistantField), assistantField.ControlFieldKey);
                                        base.AddCheckResult(bosCheckResult);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Logging instead of rethrowing keeps one form's faulty metadata from
                            // stopping the rest; results already added for this form are kept.
                            base.AddLog(exception);
                        }
                    }
                }
                else
                {
                    // Cancellation ends the whole loop, so forms not yet reached get no results.
                    break;
                }
            }
        }
    }
}
