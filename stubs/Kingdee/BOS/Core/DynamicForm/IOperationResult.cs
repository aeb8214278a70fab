// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IOperationResult: what an operation returns.
using System.Collections.Generic;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IOperationResult
    {
        bool IsSuccess { get; set; }

        bool IsShowMessage { get; set; }

        string FormTitle { get; set; }

        OperateResultCollection OperateResult { get; set; }

        List<ValidationErrorInfo> ValidationErrors { get; set; }

        IEnumerable<DynamicObject> SuccessDataEnity { get; set; }

        IEnumerable<ExtendedDataEntity> Rows { get; }

        Dictionary<object, int> MapSuccessDataEnityIndex { get; set; }

        InteractionContext InteractionContext { get; set; }

        CustomMessageModel CustomMessageModel { get; set; }
    }
}
