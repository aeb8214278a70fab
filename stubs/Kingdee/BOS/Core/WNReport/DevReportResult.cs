// Stand-in for the platform's Kingdee.BOS.Core.WNReport.DevReportResult: the tables of a developer report's data and what each comes from.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.Core.WNReport
{
    public class DevReportResult
    {
        public DataSet ResultData { get; set; } = new DataSet();

        public List<DevResultTableInfo> TableInfos { get; set; } = new List<DevResultTableInfo>();

        public void AddTable(DataTable table, DevResultTableInfo info)
        {
            this.ResultData.Tables.Add(table);
            this.TableInfos.Add(info);
        }

        // A data set taken as a result: its tables are the result's.
        public static implicit operator DevReportResult(DataSet dataSet)
        {
            return new DevReportResult { ResultData = dataSet };
        }
    }
}
