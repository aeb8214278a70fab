/*
 * Reports bill status fields that have no status items defined, on bill and basic-data forms only.
 * Each qualifying form with at least one such field yields one result, a Warning covering the
 * empty fields when any exist. Forms lacking this field type are skipped. Cancellation is polled
 * before each form, and an exception raised while inspecting a form is logged before the next form
 * is tried.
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
    /// 单据状态字段检测
    /// </summary>
    public class BillStatusFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 初始化 <see cref="BillStatusFieldBosCheck"/> 类的新实例
        /// </summary>
        public BillStatusFieldBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "单据状态字段检测",
                Desc = "检查单据状态字段是否存在设计缺陷"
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
                // A cancelled run stops at once, keeping results for forms already handled.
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
                            .OfType<BillStatusField>()
                            .ToArray();

                        if (fields.IsEmpty())
                        {
                            continue;
                        }

                        // 检测【状态列表】属性是否为空
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【状态列表】属性是否为空", "00215132030032272", SubSystemType.FORM)
                        };
                        // Only the status item list is examined; a field passes as long as that
                        // list is not empty.
                        var errorFields = fields
                            .Where(f => f.StatusItems.IsEmpty())
                            .ToArray();
                        if (!errorFields.IsEmpty())
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = string.Format(ResManager.LoadKDString("以下单据状态字段的【状态列表】属性为空，会导致跟状态转换相关的业务功能无法正常使用，请核查后修复：\r\n{0}。", "00215132030032607", SubSystemType.FORM), GetFieldDisplayName(errorFields));
                        }
                        // Added even when no field failed, so each form that reaches this point
                        // records one result for this sub-check.
                        AddCheckResult(result);
                    }
                    catch (Exception ex)
                    {
                        // Logging here keeps one failing form from ending the whole check.
                        AddLog(ex);
                    }
                }
            }
        }
    }
}
