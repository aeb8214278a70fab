/*
 * Checks quantity fields in bill, basic-data and model type 500 metadata for their unit and
 * base-quantity links. For each form it treats ControlFieldKey and then BaseQtyFieldKey the same
 * way. First it adds one result per property, listing every field where that property is blank,
 * graded Error. Then it adds one Fatal result for each field whose non-blank key names no field in
 * the form's business info. Cancellation is polled between objects, and an exception in one form
 * is logged while the loop continues.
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
    /// 数量字段检测
    /// </summary>
    public class QtyFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public QtyFieldBosCheck()
        {
            base.CheckItem = new BosCheckInfo
            {
                Name = "数量字段检测",
                Desc = "检查数量字段是否存在设计缺陷"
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
                // Checked once per object, before any work on it begins.
                if (IsCancellationRequested())
                {
                    return;
                }

                // Model type id 500 is accepted alongside bill and basic data, so this check
                // covers one more model type than the price and multi-select checks.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill ||
                    metadata.ModelTypeId == ModelType.ModelType_BasicData ||
                    metadata.ModelTypeId == 500)
                {
                    try
                    {
                        var formId = metadata.BusinessInfo.GetForm().Id;
                        // Fields are matched by exact runtime type name rather than OfType, so a
                        // subclass of QtyField with a different class name is left out of every
                        // check here.
                        var qtyFieldArray =
                            metadata.BusinessInfo.GetFieldList().Where(o => o.GetType().Name == typeof(QtyField).Name).Cast<QtyField>().ToArray();
                        // No matching fields means no results for this form.
                        if (ListUtils.IsEmpty(qtyFieldArray))
                        {
                            continue;
                        }

                        // Added whether or not any field fails; with none failing, it holds only
                        // the form id and sub-item name.
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联单位】属性是否为空", "00215132030032290", SubSystemType.FRM)
                        };
                        var objectsArray = qtyFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【关联单位】属性为空，与单位相关的单位换算，精度，舍入类型等功能将无法正常使用，请核查后修复：\r\n{0}。", "00215132030032568", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        // Only non-blank keys are resolved, so a field already flagged as blank is
                        // not reported again as missing.
                        objectsArray = qtyFieldArray.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.ControlFieldKey)).ToArray();
                        foreach (var field in objectsArray)
                        {
                            // A null from GetField is taken to mean the key names no field in this
                            // form.
                            var controlField = metadata.BusinessInfo.GetField(field.ControlFieldKey);
                            if (controlField != null)
                            {
                                continue;
                            }
                            result = new BosCheckResult
                            {
                                CheckObject = formId,
                                CheckSubItemName = ResManager.LoadKDString("检查【关联单位】属性指定的字段是否存在", "00215132030032616", SubSystemType.FRM)
                            };
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("{0}的【关联单位】属性指定的字段【{1}】在当前业务对象中不存在，与单位相关的单位换算，精度，舍入类型等功能将无法正常使用，请核查后修复。", "00215132030032617", SubSystemType.FRM),
                                GetFieldDisplayName(field), field.ControlFieldKey);
                            base.AddCheckResult(result);
                        }

                        // The base-quantity checks repeat the unit checks' two steps against
                        // BaseQtyFieldKey, so their results follow all unit results for the same
                        // form.
                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【对应基本单位数量字段】属性是否为空", "00215132030032292", SubSystemType.FRM)
                        };
                        objectsArray = qtyFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.BaseQtyFieldKey)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【对应基本单位数量字段】属性为空，将导致无法在当前单位数量和基本单位数量间进行自动换算，请核查后修复：\r\n{0}。", "00215132030032569", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        objectsArray = qtyFieldArray.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.BaseQtyFieldKey)).ToArray();
                        foreach (var field in objectsArray)
                        {
                            // E.g. a field whose BaseQtyFieldKey names a field absent from the
                            // form yields a Fatal result naming both the field and the key.
                            var controlField = metadata.BusinessInfo.GetField(field.BaseQtyFieldKey);
                            if (controlField != null)
                            {
                                continue;
                            }
                            result = new BosCheckResult
                            {
                                CheckObject = formId,
                                CheckSubItemName = ResManager.LoadKDString("检查【对应基本单位数量字段】属性指定的字段是否存在", "00215132030032570", SubSystemType.FRM)
                            };
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("{0}的对应基本单位数量字段【{1}】在当前业务对象中不存在，将导致无法在当前单位数量和基本单位数量间进行自动换算，请核查后修复。", "00215132030032571", SubSystemType.FRM),
                                GetFieldDisplayName(field), field.BaseQtyFieldKey);
                            base.AddCheckResult(result);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is logged, any results this form already produced stay,
                        // and the next object is checked.
                        base.AddLog(ex);
                    }
                }
            }
        }
    }
}
