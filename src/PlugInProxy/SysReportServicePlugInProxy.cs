/*
 * Forwards report service calls to report service plug-ins kept in a list supplied by the caller.
 * Except for ClearAllTempTable, every method that loops over the list breaks after the first
 * plug-in, so later plug-ins are not called and an empty list gives null, an empty string or an
 * unfilled result. ClearAllTempTable visits each plug-in, drops physical temporary tables through
 * TemporaryTableService and view tables through batched DROP VIEW statements, then clears that
 * plug-in's export list. The report getters copy data, headers, titles, row count and summaries
 * from the plug-in into a new result, sharing SetReportData across the plain, tree and move paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Log;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.PlugInProxy
{
    internal class SysReportServicePlugInProxy
    {
        #region 插件事件
        /// <summary>
        /// Holds the constructor's list itself, so RegisterPlugIn also adds to the caller's list.
        /// </summary>
        private List<AbstractSysReportServicePlugIn> _plugIns;

        internal SysReportServicePlugInProxy(List<AbstractSysReportServicePlugIn> plugIns)
        {
            _plugIns = plugIns;
        }

        internal void RegisterPlugIn(AbstractSysReportServicePlugIn plugIn)
        {
            _plugIns.Add(plugIn);
        }

        #endregion

        internal DataTable GetData(IRptParams filter, bool isAfterQueryCloseReport)
        {
            DataTable dt = null;
            foreach (var plugIn in _plugIns)
            {
                dt = plugIn.GetData(filter, isAfterQueryCloseReport);
                break;
            }
            return dt;
        }

        /// <summary>
        /// GetData is called only for its effect and its table is discarded; TempTableName is read
        /// from the same plug-in after the query has run.
        /// </summary>
        internal string GetDataTableName(IRptParams filter, bool isAfterQueryCloseReport)
        {
            string tempTableName = string.Empty;
            foreach (var plugIn in _plugIns)
            {
                plugIn.GetData(filter, isAfterQueryCloseReport);
                tempTableName = plugIn.TempTableName;
                break;
            }
            return tempTableName;
        }

        /// <summary>
        /// Move report parameters run GetListAndReportData and others run GetData, in both cases
        /// only so that TempTableName can be read afterwards.
        /// </summary>
        internal string GetDataTableName(ReportServiceParameter parameter)
        {
            string tempTableName = string.Empty;
            foreach (var plugIn in _plugIns)
            {
                if (parameter is MoveReportServiceParameter)
                {
                    plugIn.GetListAndReportData(parameter.RptFilterParams);
                }
                else
                {
                    plugIn.GetData(parameter.RptFilterParams);
                }
                tempTableName = plugIn.TempTableName;
                break;
            }
            return tempTableName;
        }

        /// <summary>
        /// 清理当前报表下的所有临时表
        /// </summary>
        internal void ClearAllTempTable()
        {
            foreach (var plugIn in _plugIns)
            {
                var tableNameList = plugIn.ExportTempTableList;
                var rptProperty = plugIn.ReportProperty;
                // Plug-ins whose ExportTempTableList is null or empty are neither cleaned nor
                // reset.
                if (tableNameList != null && tableNameList.Count > 0)
                {
                    // 物理表
                    var realTableNames = new HashSet<string>();
                    //视图结果集表，视图表名不能直接删除，需要执行删除视图SQL
                    var viewTableNames = new List<string>();
                    // 首先获取当前插件类里所有的临时表名的集合
                    foreach (string item in tableNameList)
                    {
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(item))
                        {
                            // 视图结果集表
                            if (rptProperty.TempTableType == BOSEnums.Enu_TempTableType.ViewTable)
                            {
                                if (!viewTableNames.Contains(item))
                                {
                                    viewTableNames.Add(item);
                                }
                            }
                            else if (!realTableNames.Contains(item))
                            {
                                realTableNames.Add(item);
                            }
                        }
                    }
                    // 物理临时表，使用删临时表的方法
                    if (realTableNames.Count > 0)
                    {
                        TemporaryTableService temporaryTableService = new TemporaryTableService();
                        // Physical tables are dropped in one call on the plug-in's own Context.
                        temporaryTableService.DropTable(plugIn.Context, realTableNames);
                    }
                    // 查询表结果视图的需要删除视图
                    if (viewTableNames.Count > 0)
                    {
                        var sqlList = new List<string>();
                        // Each view name fills both placeholders, so DROP VIEW runs only when the
                        // name is found in KSQL_USERTABLES.
                        string dropTableSql = "IF EXISTS (SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = '{0}')" + "DROP VIEW {0};";
                        foreach (string item in viewTableNames)
                        {
                            // Only names made entirely of letters, digits and underscores are
                            // formatted into SQL; blank names were already removed above.
                            if (!IsSafeObjectName(item))
                            {
                                continue;
                            }
                            sqlList.Add(string.Format(dropTableSql,item));
                        }
                        // Statements for one plug-in are sent as one batch, and nothing is sent
                        // when every name was skipped.
                        if (sqlList.Count > 0)
                        {
                            DBService dbService = new DBService();
                            dbService.ExecuteBatch(plugIn.Context, sqlList);
                        }
                    }
                    // 最后重置插件类里的临时表名集合
                    this.ResetExportTemp(plugIn);
                }   
            }
        }

        private static bool IsSafeObjectName(string name)
        {
            // char.IsLetterOrDigit also accepts non-ASCII letters and digits.
            return name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
        }

        private void ResetExportTemp(AbstractSysReportServicePlugIn plugIn)
        {
            if (plugIn.ExportTempTableList != null)
            {
                plugIn.ExportTempTableList.Clear();
            }
        }


        /// <summary>
        /// 获取报表数据
        /// </summary>
        internal IReportData GetExportData(ReportServiceParameter parameter)
        {
            IReportData rptData = new ReportData();
            foreach (var plugIn in _plugIns)
            {
                // For move reports rptData is replaced by the plug-in's own result and the
                // assignments below are written onto that object; summaries are always fetched
                // here, unlike in SetReportData.
                if (parameter is MoveReportServiceParameter)
                {
                    rptData = plugIn.GetListAndReportData(parameter.RptFilterParams);
                }
                else
                {
                    rptData.DataSource = plugIn.GetData(parameter.RptFilterParams);
                }
                rptData.ReportProperty = plugIn.ReportProperty;
                rptData.ReportHeader = plugIn.ReportHeader;
                rptData.ReportHeaderForDesigner = plugIn.ReportHeaderForDesigner;
                rptData.ReportTitles = plugIn.ReportTitles;
                rptData.DynamicHeader = plugIn.DynamicHeader;
                rptData.RowCount = plugIn.GetRowsCount(parameter.RptFilterParams);
                rptData.SummaryDataTable = plugIn.GetSummaryData(parameter.RptFilterParams);
                rptData.SummaryFields = plugIn.SummarySpecialFields;
                rptData.MaxDecimalData = plugIn.GetMaxSummaryDecimalData(parameter.RptFilterParams);
                break;
            }
            return rptData;
        }


        /// <summary>
        /// 获取交叉表报表数据
        /// </summary>
        internal IPivotGridReport GetCrossReportData(ReportServiceParameter parameter)
        {
            IPivotGridReport rptData = new PivotGridReport();
            foreach (var plugIn in _plugIns)
            {
                // For a pivot report only data, property, titles and SettingInfo are copied; no
                // row count or summary is read.
                rptData.DataSource = plugIn.GetData(parameter.RptFilterParams);
                rptData.ReportProperty = plugIn.ReportProperty;
                rptData.ReportTitles = plugIn.ReportTitles;
                rptData.SettingInfo = plugIn.SettingInfo;
                break;
            }
            return rptData;
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        internal IReportData GetReportData(ReportServiceParameter parameter)
        {
            IReportData rptData = new ReportData();
            foreach (var plugIn in _plugIns)
            {
                rptData.DataSource = plugIn.GetData(parameter.RptFilterParams);
                SetReportData(parameter, rptData, plugIn);
                break;
            }
            return rptData;
        }

        /// <summary>
        /// Headers, titles and row count are always copied. Summaries and the max decimal data are
        /// read only when the plug-in has at least one temp table name, and summary data is also
        /// skipped for group summaries with a non-blank DynamicFilterGroupbyString.
        /// </summary>
        private void SetReportData(ReportServiceParameter parameter, IReportData report, AbstractSysReportServicePlugIn plugIn)
        {

            report.ReportProperty = plugIn.ReportProperty;
            report.ReportHeader = plugIn.ReportHeader;
            report.ReportHeaderForDesigner = plugIn.ReportHeaderForDesigner;
            report.ReportTitles = plugIn.ReportTitles;
            report.DynamicHeader = plugIn.DynamicHeader;
            report.RowCount = plugIn.GetRowsCount(parameter.RptFilterParams);
            if (plugIn.TempTableNameList == null || plugIn.TempTableNameList.Count == 0)
            {
                return;
            }
            if (!plugIn.ReportProperty.IsGroupSummary
                   || ObjectUtils.IsNullOrEmptyOrWhiteSpace(plugIn.ReportProperty.GroupSummaryInfoData.DynamicFilterGroupbyString))
            {
                report.SummaryDataTable = plugIn.GetSummaryData(parameter.RptFilterParams);
                report.SummaryFields = plugIn.SummarySpecialFields;
            }
            report.MaxDecimalData = plugIn.GetMaxSummaryDecimalData();
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        internal ITreeReport GetTreeReportData(ReportServiceParameter parameter)
        {
            ITreeReport rptData = new TreeReport();
            foreach (var plugIn in _plugIns)
            {
                var filter = parameter.RptFilterParams as TreeRptParams;
                // Tree nodes are fetched only when CurrentGroupID is "-1"; for other groups
                // ListTreeNode keeps the value TreeReport was created with.
                if (filter.CurrentGroupID == "-1")
                {
                    rptData.ListTreeNode = plugIn.GetTreeNodes(filter);
                }
                rptData.DataSource = plugIn.GetData(parameter.RptFilterParams);
                SetReportData(parameter, rptData, plugIn);
                break;
            }
            return rptData;
        }

        /// <summary>
        /// 删除临时表
        /// </summary>
        internal void DropTempTable()
        {
            foreach (var plugIn in _plugIns)
            {
                // CloseReport runs before DropTempTable.
                plugIn.CloseReport();
                plugIn.DropTempTable();
                break;
            }
        }

        /// <summary>
        /// Performs the same close and drop as DropTempTable, then CloseReportInstance, in that
        /// order.
        /// </summary>
        internal void CloseReportInstance()
        {
            foreach (var plugIn in _plugIns)
            {
                plugIn.CloseReport();
                plugIn.DropTempTable();
                plugIn.CloseReportInstance();
                break;
            }
        }


        internal IMoveReport GetListAndReportData(MoveReportServiceParameter parameter)
        {
            // Stays null when no plug-in is registered; otherwise the plug-in's own move report
            // object is completed by SetReportData.
            IMoveReport rptData = null;
            foreach (var plugIn in _plugIns)
            {
                rptData = plugIn.GetListAndReportData(parameter.RptFilterParams);
                SetReportData(parameter, rptData, plugIn);
                break;
            }
            return rptData;
        }

        internal MoveRptAllPage ExportMoveRptAllPage(MoveReportServiceParameter parameter)
        {
            MoveRptAllPage moveRptData = null;
            foreach (var plugIn in _plugIns)
            {
                moveRptData = plugIn.ExportMoveRptAllPage(parameter.RptFilterParams);
                break;
            }
            return moveRptData;
        }
    }
}
