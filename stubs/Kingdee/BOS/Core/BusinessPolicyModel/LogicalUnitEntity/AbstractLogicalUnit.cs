// Stand-in for the platform's Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity.AbstractLogicalUnit: one step of a policy; the engine fills its [InputProperty] properties, calls Do and reads its [OutputProperty] properties.
using System;

namespace Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity
{
    [Serializable]
    public abstract class AbstractLogicalUnit
    {
        public virtual string Name
        {
            get { return this.GetType().Name; }
        }

        public abstract void Do();
    }
}
