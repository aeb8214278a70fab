// Stand-in for the platform's Kingdee.BOS.BusinessEntity.K3BD.Report.FormReportItem: a form a user used much in one month.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.K3BD.Report
{
    [Serializable]
    public class FormReportItem
    {
        public static explicit operator FormReportItem(DynamicObject row)
        {
            return new FormReportItem
            {
                FormId = Convert.ToString(row["FOBJECTTYPEID"]),
                FormName = Convert.ToString(row["FNAME"]),
                Counts = Convert.ToInt32(row["FCOUNTS"]),
                Growth = Convert.ToDecimal(row["FGROWTH"])
            };
        }

        public string FormId { get; set; }

        public string FormName { get; set; }

        public int Counts { get; set; }

        public decimal Growth { get; set; }
    }
}
