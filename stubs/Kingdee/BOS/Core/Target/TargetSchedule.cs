// Stand-in for the platform's Kingdee.BOS.Core.Target.TargetSchedule: a target's calculation settings and schedule (T_BAS_TARGETSETTING).
using System;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core.Target.Enums;

namespace Kingdee.BOS.Core.Target
{
    [Serializable]
    public class TargetSchedule
    {
        public string TargetId { get; set; }

        public string TargetNumber { get; set; }

        public string TargetName { get; set; }

        public string DataSourceId { get; set; }

        public TargetEnums.TargetType TargetType { get; set; }

        public TargetEnums.TargetCalMethor CalMethor { get; set; }

        public TargetEnums.TargetValueType TargetValueType { get; set; }

        public TargetEnums.TargetScheduleStatus Status { get; set; }

        public TargetEnums.ExecuteStatus ExecuteStatus { get; set; }

        public ExecuteIntervalUnit ExecuteIntervalUnit { get; set; }

        public int ExecuteInterval { get; set; }

        public string TargetCalCycleId { get; set; }

        public DateTime BeginTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime TargetCycleExecuteTime { get; set; }

        public DateTime ExecuteTime { get; set; }

        public bool IsRun { get; set; }

        public List<BelongObjectDimen> BelongObjectDimenList { get; set; }

        public TargetCalPlugInModel TargetCalPlugInModel { get; set; }
    }
}
