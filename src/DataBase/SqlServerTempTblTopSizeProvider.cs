/*
 * Keeps a database table of the SQL Server temporary tables whose names start with "tmp" and that
 * hold the most rows, and refills it at most once per interval. The static Instance is built on
 * first use, and its constructor reads the refresh interval in minutes and the number of names to
 * keep from app settings. GetTopSizeRecordTableName is the entry point: it checks that the table
 * exists, calls Refresh when the interval has passed since the last refresh, and returns the table
 * name. Refresh truncates the table and refills it from sysindexes.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core.DataBase
{
    /// <summary>
    /// 临时表单表数据记录量排序的提供类
    /// </summary>
    class SqlServerTempTblTopSizeProvider
    {
         /// <summary>
        /// 临时表TOP记录的表名称
        /// </summary>
        private const string TOP_TEMP_TABLE_NAME = "T_BAS_TEMPORARYTABLETOP";


        /// <summary>
        /// Starting at MinValue makes the first call that finds the table run Refresh, since
        /// MinValue plus one hour is always earlier than now.
        /// </summary>
        private DateTime _lastRefreshTime = DateTime.MinValue;
        /// <summary>
        /// 获取记录定时器，默认一个小时
        /// </summary>
        private TimeSpan _timerTimeSpan;
        /// <summary>
        /// 获取记录条数，默认10000条
        /// </summary>
        private int TopCount = 10000;
        /// <summary>
        /// 临时表TOP记录静态实例
        /// </summary>
        public static SqlServerTempTblTopSizeProvider Instance { get; private set; }

        static SqlServerTempTblTopSizeProvider()
        {
            Instance = new SqlServerTempTblTopSizeProvider();
        }
        public SqlServerTempTblTopSizeProvider()
        {
            _lastRefreshTime = DateTime.MinValue;
            // The one-hour default is replaced by any integer the setting parses to, read as
            // minutes: "30" gives 30 minutes, and "0" makes every call to
            // GetTopSizeRecordTableName refresh.
            _timerTimeSpan = new TimeSpan(1, 0, 0);
            if (Kingdee.BOS.KDConfiguration.Current != null)
            {
                string strRefreshTime = Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_tempTableClearTopSizeRecordRefreshTimer");
                int refreshTime = 0;
                if (int.TryParse(strRefreshTime, out refreshTime))
                {
                    _timerTimeSpan = new TimeSpan(0, refreshTime, 0);
                }

                string strTopCount = Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_tempTableClearTopSizeRecordRefreshCount");
                int count = 0;
                if (int.TryParse(strTopCount, out count))
                {
                    // Only counts above 10 replace the default of 10000: "5" keeps 10000, while
                    // "50" keeps the 50 largest tables.
                    if (count > 10)
                    {
                        TopCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// 获取临时表TOP记录的表名称
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public string GetTopSizeRecordTableName(Context ctx)
        {
            // If the table does not exist, callers get an empty string and no refresh is tried.
            if (!DBUtils.IsExistTable(ctx, TOP_TEMP_TABLE_NAME))
            {
                return string.Empty;
            }
            // With a 1-hour interval and a last refresh at 09:00, a call at 09:30 skips the
            // refresh and a call at 10:01 runs it.
            if (_lastRefreshTime.Add(_timerTimeSpan) < DateTime.Now)
            {
                Refresh(ctx);
            }
            return TOP_TEMP_TABLE_NAME;

        }
        /// <summary>
        /// 刷新“排序的临时表记录”表
        /// </summary>
        /// <param name="ctx"></param>
        protected void Refresh(Context ctx)
        {
            // Only tables with strictly more rows than this threshold are listed: 100000 by
            // default, or the setting when it parses to a value above 1.
            int tableRowCount = 100000;
            int rowCount = 0;
            string strRowCount = Kingdee.BOS.KDConfiguration.Current.GetAppSettingItemValue("_tempTableClearTopSizeRecordRefreshRowCount");
            if (int.TryParse(strRowCount, out rowCount))
            {
                if (rowCount > 1)
                {
                    tableRowCount = rowCount;
                }
            }
            // The time is stamped before the SQL runs, so a refresh that fails still waits a full
            // interval before it is tried again.
            _lastRefreshTime = DateTime.Now;
            string strClearDataSql = string.Format("/*dialect*/TRUNCATE TABLE {0} ", TOP_TEMP_TABLE_NAME);
            
            //通过加nolock去掉表锁
            string strInsertDataSql = 
                string.Format(
@"/*dialect*/INSERT INTO {0} (FTABLENAME) select top {1} object_name(id) FTABLENAME
from sysindexes with(nolock) where object_name(id) like 'tmp%' and indid in(0,1) and rows > {2}
 order by rows desc", 
TOP_TEMP_TABLE_NAME, TopCount, tableRowCount);
            try
            {
                // The truncate runs before the insert, so the table is briefly empty between the
                // two, and a failed truncate skips the insert; each call passes 15 to
                // ExecuteWithTime.
                DBUtils.ExecuteWithTime(ctx, strClearDataSql, null, 15);
                DBUtils.ExecuteWithTime(ctx, strInsertDataSql, null, 15);
            }
            catch (Exception ep)
            {
                // Errors are only logged, so GetTopSizeRecordTableName still returns the table
                // name after a failed refresh.
                Logger.Error("BOS", "the temporary table refresh the top size record is error.", ep);
            }
        }

        protected void CreateTable(Context ctx)
        {
            // Builds the table with its single FTABLENAME column, VARCHAR(36), not null,
            // defaulting to a space.
            string strSql = string.Format("CREATE TABLE {0}(FTABLENAME VARCHAR(36) DEFAULT ' ' NOT NULL)", TOP_TEMP_TABLE_NAME);
            DBUtils.Execute(ctx, strSql);
        }
    }
}
