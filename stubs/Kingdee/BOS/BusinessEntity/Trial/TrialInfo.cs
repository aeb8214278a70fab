// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Trial.TrialInfo: one trial of a function (a row of T_BAS_TRIALINFO).
using System;

namespace Kingdee.BOS.BusinessEntity.Trial
{
    public class TrialInfo
    {
        public string FID { get; set; }

        public string FormId { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string PtNumber { get; set; }

        public string TopClassId { get; set; }

        public string Status { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int ApplyUser { get; set; }
    }
}
