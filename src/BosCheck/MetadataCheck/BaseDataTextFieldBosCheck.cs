/*
 * Checks editable base-data text fields on bill and basic-data forms for a blank base-data lookup
 * type and reports the outcome through the inherited AddCheckResult. Check calls the base Check,
 * then visits each checked form in order and stops before the next one once cancellation is
 * requested. Each form with such fields gets exactly one result, which is an error listing the
 * fields when any lookup type is blank. An exception on one form is logged, and checking moves on
 * to the next form.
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
    public class BaseDataTextFieldBosCheck : AbstractMetadataBosCheck
    {
        public BaseDataTextFieldBosCheck()
        {
            this.CheckItem = new BosCheckInfo
            {
                Name = "可编辑基础资料字段检测",
                Desc = "检查可编辑基础资料字段是否存在设计缺陷"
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
                            // OfType keeps BaseDataTextField and its subclasses, unlike the exact
                            // type-name match in the assistant-field check. A form with none of
                            // them is skipped with no result.
                            BaseDataTextField[] baseDataTextFields = formMetadata.BusinessInfo.GetFieldList().OfType<BaseDataTextField>().ToArray<BaseDataTextField>();
                            if (ListUtils.IsEmpty<BaseDataTextField>(baseDataTextFields))
                            {
                                continue;
                            }
                            //检查【基础资料类型】属性是否为空
                            BosCheckResult bosCheckResult = new BosCheckResult
                            {
                                CheckObject = id,
                                CheckSubItemName = ResManager.LoadKDString("检查【基础资料类型】属性是否为空", "00215132030032210", SubSystemType.WEB, new object[0])
                            };
                            BaseDataTextField[] emptyLookUpFields = (from o in baseDataTextFields
                                                          where ObjectUtils.IsNullOrEmptyOrWhiteSpace(o.LookUpObjectID)
                                                          select o).ToArray<BaseDataTextField>();
                            // All fields with a blank lookup type go into one ERROR result; the
                            // result is still added when none are blank.
                            if (!ListUtils.IsEmpty<BaseDataTextField>(emptyLookUpFields))
                            {
                                bosCheckResult.CheckResultType = BosCheckInfo.BosCheckResultType.ERROR;
                                bosCheckResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【基础资料类型】属性为空，会导致运行时基础资料字段无法显示数据，请核查后修复：\r\n{0}。", "00215132030032547", SubSystemType.WEB, new object[0]), base.GetFieldDisplayName(emptyLookUpFields));
                            }
                            base.AddCheckResult(bosCheckResult);
                        }
                        catch (Exception exception)
                        {
                            // Logging instead of rethrowing lets the remaining forms be checked.
                            base.AddLog(exception);
                        }
                    }
                }
                else
                {
                    // Cancellation ends the loop; forms not yet reached get no results.
                    break;
                }
            }
        }
    }
}
