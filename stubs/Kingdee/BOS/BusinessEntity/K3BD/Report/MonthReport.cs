// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.MonthReport: a user's report of one month.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class MonthReport
    {
        public WorkReport WorkReport { get; set; }

        public List<FormReportItem> FormReport { get; set; }

        public BusinessProcessReport BusinessProcessReport { get; set; }

        public MyProcessReport MyProcessReport { get; set; }
    }
}
