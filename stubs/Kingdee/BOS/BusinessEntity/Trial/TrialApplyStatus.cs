// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Trial.TrialApplyStatus: the stored trial states.
namespace Kingdee.BOS.BusinessEntity.Trial
{
    public static class TrialApplyStatus
    {
        public const int UnApply = 0;

        public const int Apply = 1;

        public const int Expired = 2;

        public const int CanNotUse = 3;

        public const int Refuse = 5;
    }
}
