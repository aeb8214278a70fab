// Stand-in for the platform's Kingdee.BOS.Core.Report.PlugIn.AbstractSysReportServicePlugIn: base of a report's data-source plug-in.
// The plug-in gives the rows (GetData); the base keeps what the report service reads back and drops the plug-in's temporary tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Report.PlugIn
{
    public abstract class AbstractSysReportServicePlugIn
    {
        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        // The temporary table the last query filled, and every temporary table the plug-in made.
        public string TempTableName { get; set; }

        public List<string> TempTableNameList { get; set; } = new List<string>();

        public List<string> ExportTempTableList { get; set; } = new List<string>();

        public ReportProperty ReportProperty { get; set; } = new ReportProperty();

        public ReportHeader ReportHeader { get; set; }

        public ReportHeader ReportHeaderForDesigner { get; set; }

        public ReportTitles ReportTitles { get; set; }

        public bool DynamicHeader { get; set; }

        public List<SummaryField> SummarySpecialFields { get; set; } = new List<SummaryField>();

        public PivotReportSettingInfo SettingInfo { get; set; }

        public virtual void SetContext(Context ctx, BusinessInfo businessInfo)
        {
            this.Context = ctx;
            this.BusinessInfo = businessInfo;
        }

        public abstract DataTable GetData(IRptParams filter);

        // The rows; closing the report (and dropping its tables) right after when asked.
        public DataTable GetData(IRptParams filter, bool isAfterQueryCloseReport)
        {
            DataTable data = this.GetData(filter);
            if (isAfterQueryCloseReport)
            {
                this.CloseReport();
                this.DropTempTable();
            }
            return data;
        }

        public virtual IMoveReport GetListAndReportData(IRptParams filter)
        {
            return new MoveReport { DataSource = this.GetData(filter) };
        }

        public virtual int GetRowsCount(IRptParams filter)
        {
            DataTable data = this.GetData(filter);
            return data == null ? 0 : data.Rows.Count;
        }

        // No summary row unless the plug-in gives one.
        public virtual DataTable GetSummaryData(IRptParams filter)
        {
            return null;
        }

        public virtual Dictionary<string, int> GetMaxSummaryDecimalData(IRptParams filter = null)
        {
            return new Dictionary<string, int>();
        }

        public virtual List<TreeNode> GetTreeNodes(IRptParams filter)
        {
            return new List<TreeNode>();
        }

        public virtual MoveRptAllPage ExportMoveRptAllPage(IRptParams filter)
        {
            MoveRptAllPage allPage = new MoveRptAllPage();
            allPage.Pages.Add(this.GetListAndReportData(filter));
            return allPage;
        }

        public virtual void CloseReport()
        {
        }

        // Drops the temporary tables the plug-in made (names of letters, digits and '_' only).
        public virtual void DropTempTable()
        {
            foreach (string table in this.TempTableNameList.Where(t => !string.IsNullOrWhiteSpace(t) && t.All(c => char.IsLetterOrDigit(c) || c == '_')).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                App.Data.DBUtils.Execute(this.Context, "DROP TABLE IF EXISTS " + table);
            }
            this.TempTableNameList.Clear();
        }

        public virtual void CloseReportInstance()
        {
        }
    }
}
