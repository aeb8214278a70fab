// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.OperationResultExt: helpers over operation results.
using System.Collections.Generic;
using Kingdee.BOS.Core.Validation;

namespace Kingdee.BOS.Core.DynamicForm
{
    public static class OperationResultExt
    {
        // Adds the validation errors of a result to its messages, as failed ones.
        public static void MergeValidateErrors(IOperationResult result)
        {
            if (result == null || result.ValidationErrors == null || result.ValidationErrors.Count == 0)
            {
                return;
            }
            if (result.OperateResult == null)
            {
                result.OperateResult = new OperateResultCollection();
            }
            foreach (ValidationErrorInfo error in result.ValidationErrors)
            {
                result.OperateResult.Add(new OperateResult
                {
                    PKValue = error.BillPKID,
                    Name = error.Title,
                    Message = error.Message,
                    SuccessStatus = false,
                    MessageType = MessageType.Error,
                    DataEntityIndex = error.DataEntityIndex,
                    RowIndex = error.RowIndex
                });
            }
        }

        // Adds the source's messages and validation errors to the target; the target fails when the source failed.
        public static void MergeResult(IOperationResult target, IOperationResult source)
        {
            if (target == null || source == null)
            {
                return;
            }
            if (source.OperateResult != null)
            {
                if (target.OperateResult == null)
                {
                    target.OperateResult = new OperateResultCollection();
                }
                target.OperateResult.AddRange(source.OperateResult);
            }
            if (source.ValidationErrors != null)
            {
                if (target.ValidationErrors == null)
                {
                    target.ValidationErrors = new List<ValidationErrorInfo>();
                }
                target.ValidationErrors.AddRange(source.ValidationErrors);
            }
            target.IsSuccess = target.IsSuccess && source.IsSuccess;
        }
    }
}
