// Stand-in for the platform's Kingdee.BOS.Core.Target.TargetExecuteResult: the record of one target calculation run (BAS_TargetExecuteResult).
using System;
using Kingdee.BOS.Core.Target.Enums;

namespace Kingdee.BOS.Core.Target
{
    [Serializable]
    public class TargetExecuteResult
    {
        public string TargetId { get; set; }

        public string TargetNumber { get; set; }

        public LocaleValue TargetName { get; set; }

        public TargetEnums.TargetType TargetType { get; set; }

        public string DataSourceId { get; set; }

        public string UseObject { get; set; }

        public DateTime ExecuteStartTime { get; set; }

        public DateTime ExecuteEndTime { get; set; }

        public string TimeConsuming { get; set; }

        public TargetEnums.TargetCalMethor TargetCalMethor { get; set; }

        public TargetEnums.ExecuteType ExecuteType { get; set; }

        public TargetEnums.ExecuteStatus ExecuteStatus { get; set; }

        public string ExecuteInfo { get; set; }
    }
}
