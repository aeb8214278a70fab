// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.ConvertOperationResult: the result of a push or draw, with the target bills it made.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm
{
    [Serializable]
    public class ConvertOperationResult : OperationResult
    {
        public IEnumerable<ExtendedDataEntity> TargetDataEntities { get; set; }
    }
}
