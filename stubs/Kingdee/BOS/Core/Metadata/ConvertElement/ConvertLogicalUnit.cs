// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.ConvertLogicalUnit<T>: a logical unit of a conversion policy, with the policy's configuration.
using System;
using Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Metadata.ConvertElement
{
    [Serializable]
    public abstract class ConvertLogicalUnit<T> : AbstractLogicalUnit where T : ConvertPolicyElement
    {
        public T Configuration { get; internal set; }

        // The result the engine was given; units add their messages to it.
        [InputProperty]
        public ConvertOperationResult ConvertOperationResult { get; set; }
    }
}
