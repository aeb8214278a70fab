// Stand-in for the platform's Kingdee.BOS.Core.Target.Enums.TargetEnums: the enumerations of business targets (indicators).
namespace Kingdee.BOS.Core.Target.Enums
{
    public class TargetEnums
    {
        public enum ExecuteType
        {
            Schedule = 0,
            Driver = 1,
            TimingTask = 2
        }

        public enum ExecuteStatus
        {
            None = 0,
            Success = 1,
            Failure = 2
        }

        // FSTATUS of T_BAS_TARGETSETTING.
        public enum TargetScheduleStatus
        {
            Prepare = 0,
            Queue = 1,
            Runing = 2
        }

        public enum TargetCalMethor
        {
            None = 0,
            PlugIn = 1
        }

        // FTARGETVALUETYPE: 0 initial, 1 current, 2 record.
        public enum TargetValueType
        {
            Init = 0,
            Current = 1,
            Record = 2
        }

        public enum TargetType
        {
            Normal = 0
        }
    }
}
