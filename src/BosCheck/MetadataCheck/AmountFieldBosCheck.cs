/*
 * Checks bill and basic-data forms for amount fields whose currency link is blank or names a field
 * the form lacks. Every form with amount fields gets one result for the blank-link sub-check,
 * marked as a warning only when some link is blank. It also gets one error result for each
 * non-blank link that matches no field in the form. Forms without amount fields add nothing, and
 * an exception for one form is logged before moving on to the next.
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
    /// <summary>
    /// 金额字段检测
    /// </summary>
    public class AmountFieldBosCheck : AbstractMetadataBosCheck
    {
        public AmountFieldBosCheck()
        {
            // Sets the display name and the localized description of this check item.
            this.CheckItem = new BosCheckInfo()
            {
                Name = "金额字段检测",
                //检查金额字段是否存在设计缺陷
                Desc = ResManager.LoadKDString("检查金额字段是否存在设计缺陷", "00215132030032293", SubSystemType.BOS)
            };
        }

        public override void Check()
        {
            base.Check();

            foreach (var formMetaData in this.CheckedObjects)
            {
                // Cancellation is tested once per form, so a stop request ends the check between
                // forms and keeps results already added.
                if (this.IsCancellationRequested())
                {
                    return;
                }

                // Only bill and basic-data model types are inspected; every other form in
                // CheckedObjects is skipped.
                if (formMetaData.ModelTypeId == ModelType.ModelType_Bill
                    || formMetaData.ModelTypeId == ModelType.ModelType_BasicData)
                {
                    try
                    {
                        var form = formMetaData.BusinessInfo.GetForm();
                        var formId = form.Id;
                        var amountFields = formMetaData.BusinessInfo.GetFieldList().OfType<AmountField>().ToArray();
                        if (amountFields.IsEmpty())
                        {
                            continue;
                        }

                        var checkResult = new BosCheckResult()
                        {
                            CheckObject = formId,
                            CheckSubItemName = ResManager.LoadKDString("检查【关联币别】属性是否为空", "00215132030032298", SubSystemType.BOS)
                        };

                        //是否为空
                        var amountFields2 = amountFields.Where(o => o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace()).ToArray();
                        // With no blank links, the result is still added below, but without a
                        // result type or message.
                        if (!amountFields2.IsEmpty())
                        {
                            checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Warning;
                            //以下字段的【关联币别】属性为空，与币别相关的货币符号，精度控制等功能将无法正常使用，请核查后修复：{0}。
                            checkResult.CheckResult = string.Format(ResManager.LoadKDString("以下字段的【关联币别】属性为空，与币别相关的货币符号，精度控制等功能将无法正常使用，请核查后修复：\r\n{0}。", "00215132030032567", SubSystemType.BOS), this.GetFieldDisplayName(amountFields2));
                        }

                        this.AddCheckResult(checkResult);

                        //存在性

                        amountFields2 = amountFields.Where(o => !o.ControlFieldKey.IsNullOrEmptyOrWhiteSpace()).ToArray();
                        foreach (var field in amountFields2)
                        {
                            if (formMetaData.BusinessInfo.GetField(field.ControlFieldKey) == null)
                            {
                                checkResult = new BosCheckResult()
                                {
                                    CheckObject = formId,
                                    //检查关联字段存在性
                                    CheckSubItemName = ResManager.LoadKDString("检查【关联币别】属性指定的字段是否存在", "00215132030032624", SubSystemType.BOS)
                                };
                                checkResult.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                checkResult.CheckResult = string.Format(ResManager.LoadKDString("{0}的【关联币别】属性指定的字段【{1}】在当前业务对象中不存在，与币别相关的货币符号，精度控制等功能将无法正常使用，请核查后修复。", "00215132030032625", SubSystemType.BOS), this.GetFieldDisplayName(field), field.ControlFieldKey);
                                this.AddCheckResult(checkResult);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception for this form is logged and the loop continues with the
                        // next form.
                        this.AddLog(exception);
                    }
              
                }
            }
        }
    }
}
