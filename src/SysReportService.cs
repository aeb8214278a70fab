/*
 * Serves report requests in two ways. GetData, GetDataTableName and GetDataTableNameByParameter
 * each build a new SysReport, call Initialize and then query it. The other methods take a
 * SysReport from SysReportInstanceCache for the given parameter instead. Those that read or clear
 * data lock on that instance, so concurrent calls that receive the same instance run one at a
 * time. CloseReportInstance closes the instance and then removes its cache entry by PageId.
 */
using Kingdee.BOS.App.Core.Report;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using System.Data;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Declares no fields. All per-report state lives in SysReport instances and the cache.
    /// </summary>
    public class SysReportService : ISysReportService
    {
        /// <summary>
        /// 报表查询
        /// </summary>
        public DataTable GetData(Context ctx, BusinessInfo info, IRptParams filter, bool isAfterQueryCloseReport = true)
        {
            // 创建参数
            ReportServiceParameter parameter = new ReportServiceParameter(ctx, info, "", filter);

            // 创建报表
            SysReport rprt = new SysReport(parameter);
            // 加载
            rprt.Initialize();
            // 查询
            return rprt.GetData(isAfterQueryCloseReport);
        }

        /// <summary>
        /// 获取报表数据的临时表名
        /// 临时表中就有服务端查询的数据了，后面显示报表时再做过滤、排序、分页
        /// </summary>
        public string GetDataTableName(Context ctx, BusinessInfo info, IRptParams filter)
        {
            // 创建参数
            ReportServiceParameter parameter = new ReportServiceParameter(ctx, info, "", filter);

            // 创建报表
            SysReport rprt = new SysReport(parameter);
            // 加载
            rprt.Initialize();
            // 查询
            return rprt.GetDataTableName();
        }

        /// <summary>
        /// 根据参数对象，获取报表数据的临时表名，当前只对套打报表产生数据
        /// </summary> 
        public string GetDataTableNameByParameter(ReportServiceParameter parameter)
        {
            // 创建报表
            SysReport rprt = new SysReport(parameter);
            // 加载
            rprt.Initialize();
            // 查询
            return rprt.GetDataTableName(parameter);
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        public IReportData GetReportData(ReportServiceParameter parameter)
        {
            // Unlike GetData, the report is not built or initialized here. It comes from the cache
            // for this parameter.
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            // Locking on the report instance makes a second request that receives the same
            // instance wait until this one finishes.
            lock (rprt)
            {
                return rprt.GetReportData();
            }
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        public IMoveReport GetListAndReportData(MoveReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            // A MoveReportServiceParameter is passed to the cache the same way as a
            // ReportServiceParameter.
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            lock (rprt)
            {
                // The parameter is set inside the lock, right before the read. This keeps another
                // caller from replacing it between SetParameter and GetListAndReportData.
                rprt.SetParameter(parameter);
                return rprt.GetListAndReportData();
            }
        }

        /// <summary>
        /// 获取整个报表的所有数据，（列表+报表列）
        /// </summary>
        public MoveRptAllPage ExportMoveRptAllPage(MoveReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            // The export runs under the same instance lock as the other reads, so it cannot
            // interleave with paging calls on that report.
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            lock (rprt)
            {
                return rprt.ExportMoveRptAllPage();
            }
        }

        /// <summary>
        /// 获取树状报表数据
        /// </summary>
        public ITreeReport GetTreeReportData(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            // The tree-shaped result is read under the same per-instance lock.
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            lock (rprt)
            {
                return rprt.GetTreeReportData();
            }
        }

        /// <summary>
        /// 报表导出
        /// </summary>
        public IReportData GetExportData(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            // The export data is read under the same per-instance lock.
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            lock (rprt)
            {
                return rprt.GetExportData();
            }
        }

        /// <summary>
        /// 删报表数据的临时表
        /// </summary>
        public void DropTempTable(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            // Unlike the data reads, this call takes no lock on the report instance.
            rprt.DropTempTable();
        }

        /// <summary>
        /// 报表关闭 \ 或列表
        /// </summary>
        public void CloseReportInstance(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            // The instance is closed while still in the cache. ClearCache then removes the entry
            // keyed by parameter.PageId, so the order is close first, then forget.
            rprt.CloseReportInstance();
            sricache.ClearCache(parameter.PageId);
        }

        /// <summary>
        /// 获取交叉报表数据
        /// </summary>
        public IPivotGridReport GetCrossReportData(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            // The cross (pivot) result is read under the same per-instance lock.
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);
            lock (rprt)
            {
                return rprt.GetCrossReportData();
            }
        }

        /// <summary>
        /// 清除该单据的所有临时表-以临时表名称中的单据ID区分
        /// </summary>
        public void ClearAllTempTable(ReportServiceParameter parameter)
        {
            SysReportInstanceCache sricache = new SysReportInstanceCache();
            SysReport rprt = sricache.GetSysReportInstanceCache(parameter);

            // Clearing temp tables is locked like the reads, so it cannot run in the middle of a
            // data request on the same instance.
            lock (rprt)
            {
                rprt.ClearAllTempTable();
            }
        }
    }
}
