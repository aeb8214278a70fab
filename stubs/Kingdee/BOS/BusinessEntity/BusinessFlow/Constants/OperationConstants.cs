// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.Constants.OperationConstants: the operation numbers business-flow rules name.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow.Constants
{
    public static class OperationConstants
    {
        public const string SAVE = "Save";

        public const string AUDIT = "Audit";
    }
}
