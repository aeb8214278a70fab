// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.YearlyReport: a user's report of one year.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class YearlyReport
    {
        public string EnterpriseCode { get; set; }

        public string EnterpriseName { get; set; }

        public string KDPASSPORTID { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public int Days { get; set; }

        public int Duration { get; set; }

        public DateTime Earliest { get; set; }

        public DateTime Latest { get; set; }

        public string LateFormId { get; set; }

        public string LateFormName { get; set; }

        public char WorkTime { get; set; }

        public int WorkFlowCounts { get; set; }

        public string UpStreamKDPASSPORTID { get; set; }

        public int UpStreamUserId { get; set; }

        public string UpStreamUserName { get; set; }

        public int UpStreamCounts { get; set; }

        public string DownStreamKDPASSPORTID { get; set; }

        public int DownStreamUserId { get; set; }

        public string DownStreamUserName { get; set; }

        public int DownStreamCounts { get; set; }

        public string UnusedFormId { get; set; }

        public string UnusedFormName { get; set; }

        public string KeyWord { get; set; }

        public string FreqFormId { get; set; }

        public string FreqFormName { get; set; }

        public int FreqUsedCounts { get; set; }
    }
}
