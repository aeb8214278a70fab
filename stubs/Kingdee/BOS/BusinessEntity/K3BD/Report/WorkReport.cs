// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.WorkReport: a user's logins of one month (a row of T_BAS_USERLOGINMONTH).
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class WorkReport
    {
        public WorkReport()
        {
        }

        public WorkReport(DynamicObject row)
        {
            this.LoginDays = Convert.ToInt32(row["FLOGINDAYS"]);
            this.TotalDuration = Convert.ToDecimal(row["FTOTALDURATION"]);
            this.EarliestTime = Convert.ToDateTime(row["FEARLISTTIME"]);
            this.TopCounts = Convert.ToInt32(row["FTOPCOUNTS"]);
        }

        public int LoginDays { get; set; }

        public decimal TotalDuration { get; set; }

        public DateTime EarliestTime { get; set; }

        public int TopCounts { get; set; }
    }
}
