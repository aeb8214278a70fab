// Stand-in for the platform's Kingdee.BOS.Contracts.Report.SysReportBaseService: a report plug-in whose events run methods found by name (InvokePluginMethod);
// an event whose method the plug-in lacks (null) keeps the base's behaviour.
using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;

namespace Kingdee.BOS.Contracts.Report
{
    public class SysReportBaseService : AbstractSysReportServicePlugIn
    {
        public override DataTable GetData(IRptParams filter)
        {
            return this.InvokePluginMethod("GetData", filter) as DataTable;
        }

        public override int GetRowsCount(IRptParams filter)
        {
            object count = this.InvokePluginMethod("GetRowsCount", filter);
            return count == null ? base.GetRowsCount(filter) : Convert.ToInt32(count);
        }

        public override DataTable GetSummaryData(IRptParams filter)
        {
            return this.InvokePluginMethod("GetSummaryData", filter) as DataTable;
        }

        public override List<TreeNode> GetTreeNodes(IRptParams filter)
        {
            return this.InvokePluginMethod("GetTreeNodes", filter) as List<TreeNode> ?? base.GetTreeNodes(filter);
        }

        public override void CloseReport()
        {
            this.InvokePluginMethod("CloseReport");
        }

        protected virtual object InvokePluginMethod(string name)
        {
            return null;
        }

        protected virtual object InvokePluginMethod(string name, object args)
        {
            return null;
        }

        protected virtual object InvokePluginMethod(string name, object args1, object args2)
        {
            return null;
        }
    }
}
