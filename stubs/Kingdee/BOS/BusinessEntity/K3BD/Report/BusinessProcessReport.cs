// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.BusinessProcessReport: the business processes of a user in one month.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class BusinessProcessReport
    {
        public int ProcessCount { get; set; }

        public List<ProcessReportItem> ReportItems { get; set; }
    }
}
