// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.MyProcessReport: a user's share of the business processes of one month.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class MyProcessReport
    {
        public int ProcessCount { get; set; }

        public int ProcessCountAllUsers { get; set; }
    }
}
