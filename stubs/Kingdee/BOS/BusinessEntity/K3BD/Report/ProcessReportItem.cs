// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.ProcessReportItem: a business process a user took part in much in one month.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class ProcessReportItem
    {
        public static explicit operator ProcessReportItem(DynamicObject row)
        {
            return new ProcessReportItem
            {
                FormId = Convert.ToString(row["FOBJECTTYPEID"]),
                FormName = Convert.ToString(row["FNAME"]),
                Counts = Convert.ToInt32(row["FCOUNTS"])
            };
        }

        public string FormId { get; set; }

        public string FormName { get; set; }

        public int Counts { get; set; }
    }
}
