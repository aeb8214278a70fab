/*
 * Flags forms whose standard draft, save, submit, audit or unaudit operation converts status but
 * has no target status value. Check runs the base check first, then walks CheckedObjects and looks
 * up each of these five operation ids among the form's operations. For every match whose parameter
 * is a StatusConvertItem with a null ConvertStatusValue, it reports an Error result through
 * AddCheckResult.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.BosCheck;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.BosCheck.MetadataCheck
{
    public class FormOperationBosCheck : AbstractMetadataBosCheck
    {
        /// <summary>
        /// Only these operations are inspected; other operations on the form, including custom
        /// ones, are never checked by this class.
        /// </summary>
        private static readonly long[] OperationIds = new long[]
        {
            FormOperation.Operation_Draft,
            FormOperation.Operation_Save,
            FormOperation.Operation_Submit,
            FormOperation.Operation_Audit,
            FormOperation.Operation_UnAudit
        };

        public FormOperationBosCheck()
        {
            CheckItem = new BosCheckInfo
            {
                Name = "表单操作检测",
                Desc = "检查表单操作是否存在设计缺陷"
            };
        }

        public override void Check()
        {
            base.Check();

            foreach (var formMetadata in CheckedObjects)
            {
                // Cancellation returns from Check entirely, so forms after this one get no results
                // at all.
                if (IsCancellationRequested())
                    return;

                try
                {
                    var form = formMetadata.BusinessInfo.GetForm();
                    foreach (var operationId in OperationIds)
                    {
                        // Only the first operation with this id is examined; an operation whose
                        // parameter is not a StatusConvertItem passes without a result.
                        var formOperation = form.FormOperations.FirstOrDefault(a => a.OperationId == operationId);
                        if (formOperation != null)
                        {
                            var convertItem = formOperation.Parmeter as StatusConvertItem;
                            if (convertItem != null && convertItem.ConvertStatusValue == null)
                            {
                                var result = new BosCheckResult
                                {
                                    CheckObject = form.Id,
                                    CheckSubItemName = ResManager.LoadKDString("检查操作转换状态值是否为空", "00215132030032348", SubSystemType.ENT)
                                };
                                result.CheckResultType = BosCheckInfo.BosCheckResultType.Error;
                                result.CheckResult = string.Format(ResManager.LoadKDString("操作【{0}】的转换状态值为空，可能会导致跟状态转换相关的功能无法正常使用，请核查后修复。", "00215132030032623", SubSystemType.ENT), GetFormOperationDisplayName(formOperation));

                                AddCheckResult(result);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception on one form is logged and the loop moves on, so one malformed
                    // metadata does not stop the remaining forms from being checked.
                    AddLog(ex);
                }
            }
        }
    }
}
