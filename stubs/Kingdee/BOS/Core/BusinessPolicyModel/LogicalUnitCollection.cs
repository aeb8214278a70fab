// Stand-in for the platform's Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitCollection: the ordered units of one policy stage.
using System.Collections.ObjectModel;
using Kingdee.BOS.Core.BusinessPolicyModel.LogicalUnitEntity;

namespace Kingdee.BOS.Core.BusinessPolicyModel
{
    public class LogicalUnitCollection : Collection<AbstractLogicalUnit>
    {
    }
}
