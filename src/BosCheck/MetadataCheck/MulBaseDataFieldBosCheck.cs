/*
 * Scans bill and basic-data metadata for multi-select base-data fields and reports design defects
 * in them. Check walks CheckedObjects and stops early on cancellation. For each form with at least
 * one such field, it records four property sub-items: blank table name (Error), blank base-data
 * type (Fatal), and blank search and display field names (both Warning). For bills outside the
 * standard edition, it also adds a Fatal result for each field whose org field key names no field
 * in the same business info. An exception while checking one form is logged, and the loop moves on
 * to the next form.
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
    /// 多选基础资料字段检测
    /// </summary>
    public class MulBaseDataFieldBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MulBaseDataFieldBosCheck()
        {
            // Name and description are fixed strings here, unlike the sub-item names and messages,
            // which are loaded through ResManager.LoadKDString.
            base.CheckItem = new BosCheckInfo
            {
                Name = "多选基础资料字段检测",
                Desc = "检查多选基础资料字段是否存在设计缺陷"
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
                // Cancellation is polled once per metadata object, so an object already being
                // checked runs to its end; returning keeps every result added so far.
                if (IsCancellationRequested())
                {
                    return;
                }

                // Only bill and basic-data models are inspected; any other model type produces no
                // result.
                if (metadata.ModelTypeId == ModelType.ModelType_Bill ||
                    metadata.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    // The try wraps one object, so a failure in one form's metadata does not stop
                    // the others, and results already added for that form remain.
                    try
                    {
                        var formId = metadata.BusinessInfo.GetForm().Id;
                        // OfType also picks up subclasses of MulBaseDataField.
                        var mulBaseDataFieldArray =
                            metadata.BusinessInfo.GetFieldList().OfType<MulBaseDataField>().ToArray();
                        // A form with no multi-select fields yields no results at all, not even
                        // passing ones.
                        if (ListUtils.IsEmpty(mulBaseDataFieldArray))
                        {
                            continue;
                        }

                        // Each property sub-item gets exactly one result per form; when no field
                        // fails it is still added, with only CheckObject and CheckSubItemName set.
                        var result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【表名】属性是否为空", "00215132030032206", SubSystemType.FRM)
                        };
                        // Blank means whatever ObjectUtils.IsNullOrEmptyOrWhiteSpace accepts; e.g.
                        // with three fields where one has TableName "  ", that single field ends
                        // up in one Error result.
                        var objectsArray = mulBaseDataFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.TableName)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                            // All failing fields share one message, passed through
                            // GetFieldDisplayName into the {0} placeholder.
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【表名】属性为空，会导致数据无法保存到数据库，请核查后修复：\r\n{0}。", "00215132030032513", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【基础资料类型】属性是否为空", "00215132030032210", SubSystemType.FRM)
                        };
                        objectsArray = mulBaseDataFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.LookUpObjectID)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            // A blank lookup object is graded Fatal, above the Error given for a
                            // blank table name.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【基础资料类型】属性为空，会导致运行时基础资料字段无法显示数据，请核查后修复：\r\n{0}。", "00215132030032547", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联检索字段】属性是否为空", "00215132030032225", SubSystemType.FRM)
                        };
                        objectsArray = mulBaseDataFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.SrcFindFieldName)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            // Blank search and display field names are graded only as Warnings.
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【关联检索字段】属性为空,可能会造成运行时基础资料字段数据过滤异常，请核查后修复：\r\n{0}。", "00215132030032548", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        result = new BosCheckResult
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联基础资料字段名】属性是否为空", "00215132030032222", SubSystemType.FRM)
                        };
                        objectsArray = mulBaseDataFieldArray.Where(o => ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.SrcDisplayFieldName)).ToArray();
                        if (!ListUtils.IsEmpty(objectsArray))
                        {
                            result.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            result.CheckResult = string.Format(
                                ResManager.LoadKDString("以下字段的【关联基础资料字段名】属性为空，可能会造成运行时基础资料字段数据显示异常，请核查后修复：\r\n{0}。", "00215132030032549", SubSystemType.FRM),
                                GetFieldDisplayName(objectsArray));
                        }

                        base.AddCheckResult(result);

                        // The org field check runs only for bills, and only when the context is
                        // not the standard edition.
                        if (metadata.ModelTypeId == ModelType.ModelType_Bill && !this.CheckContext.Context.IsStandardEdition())
                        {
                            // Fields with a blank OrgFieldKey are not reported by this step at
                            // all.
                            objectsArray = mulBaseDataFieldArray.Where(o => !ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.OrgFieldKey)).ToArray();
                            foreach (var field in objectsArray)
                            {
                                // The key is looked up in this form's own business info, and a
                                // null return is taken to mean no such field exists there.
                                var orgField = metadata.BusinessInfo.GetField(field.OrgFieldKey);
                                if (orgField != null)
                                {
                                    continue;
                                }
                                // Unlike the property checks, this adds one result per failing
                                // field and nothing for fields that resolve; e.g. an OrgFieldKey
                                // of "FOrgId" that is not found gives a Fatal result naming the
                                // field and "FOrgId".
                                result = new BosCheckResult
                                {
                                    CheckObject = formId,
                                    CheckSubItemName = ResManager.LoadKDString("检查【使用组织】属性指定的字段是否存在", "00215132030032546", SubSystemType.FRM)
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Fatal;
                                result.CheckResult = string.Format(
                                    ResManager.LoadKDString("{0}的使用组织字段【{1}】在当前业务对象中不存在，将导致运行时基础资料数据按组织隔离控制失效，请核查后修复。", "00215132030032550", SubSystemType.FRM),
                                    GetFieldDisplayName(field), field.OrgFieldKey);
                                base.AddCheckResult(result);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is logged through AddLog, and the loop continues with the
                        // next object.
                        base.AddLog(ex);
                    }
                }
            }
        }
    }
}
