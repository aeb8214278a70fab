// Stand-in for the platform's Kingdee.BOS.Core.BusinessPolicyModel.IBusinessPolicy: a policy that hands the engine its logical units for one stage.
namespace Kingdee.BOS.Core.BusinessPolicyModel
{
    public interface IBusinessPolicy
    {
        LogicalUnitCollection GetLogicalUnits(string stage);
    }
}
