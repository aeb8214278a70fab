/*
 * Checks price fields in bill and basic-data metadata for a usable currency link. For each form
 * with price fields, it records one result for blank ControlFieldKey values, graded Error with all
 * failing fields in one message. It then adds one Fatal result per field whose non-blank key names
 * no field in the form's business info. Cancellation stops the scan between objects, and an
 * exception in one form is logged before the loop moves on.
 */
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    /// <summary>
    /// 单价字段检测
    /// </summary>
    public class PriceFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceFieldBosCheck()
        {
            base.CheckItem = new BosCheckInfo
            {
                Name = "单价字段检测",
                Desc = "检查单价字段是否存在设计缺陷"
            };
        }

        /// <summary>
        /// 基类的虚方法，不需要主动调用
        /// </summary>
        public override void Check()
        {
            base.Check();
            foreach (var metadata in CheckedObjects)
            {
                // Polled once per object; stopping keeps the results already added.
                if (IsCancellationRequested())
                {
                    return;
                }

                // Unlike the quantity check, only these two model types are accepted.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill ||
                    metadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var formId = metadata.BusinessInfo.GetForm().Id;
                        // OfType includes subclasses of PriceField.
                        var priceFieldArray =
                            metadata.BusinessInfo.GetFieldList().OfType<PriceField>().ToArray();
                        // A form without price fields gets no result of any kind.
                        if (ListUtils.IsEmpty(priceFieldArray))
                        {
                            continue;
                        }

                        // Added even when every field has a key; in that case it carries only the
                        // form id and sub-item name.
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联币别】属性是否为空", "00215132030032298", SubSystemType.FRM)
                        };
                        var objectsArray = priceFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【关联币别】属性为空，与币别相关的货币符号，精度控制等功能将无法正常使用，请核查后修复：\r\n{0}。", "00215132030032567", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        // This is the complement of the blank filter, so each field lands in
                        // exactly one of the two checks and is never reported twice for
                        // ControlFieldKey.
                        objectsArray = priceFieldArray.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                        foreach (var field in objectsArray)
                        {
                            // The key is resolved within this form's own business info; e.g. a
                            // price field whose key names a field absent from the form gets a
                            // Fatal result naming both.
                            var controlField = metadata.BusinessInfo.GetField(field.ControlFieldKey);
                            if (controlField != null)
                            {
                                continue;
                            }
                            result = new BosCheckResult
                            {
                                CheckObject = formId,
                                CheckSubItemName = ResManager.LoadKDString("检查【关联币别】属性指定的字段是否存在", "00215132030032624", SubSystemType.FRM)
                            };
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("{0}的【关联币别】属性指定的字段【{1}】在当前业务对象中不存在，与币别相关的货币符号，精度控制等功能将无法正常使用，请核查后修复。", "00215132030032625", SubSystemType.FRM),
                                GetFieldDisplayName(field), field.ControlFieldKey);
                            base.AddCheckResult(result);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Logged and skipped; the loop goes on to the next object.
                        base.AddLog(ex);
                    }
                }
            }
        }
    }
}
