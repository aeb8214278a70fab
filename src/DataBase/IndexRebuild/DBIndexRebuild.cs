/*
 * Starts index maintenance for the business data center of the context, either through the
 * environment detector's repair items or through a database-specific reindexer for named tables.
 * Do wraps the data center info as the only DataBaseInfo of a DetectorContext. It then has
 * EnvironmentDetector repair RebuildIndex and UpdateStatistics on Oracle types, and only
 * RebuildIndex on SQL Server. Reindex hands a table list to OracleDBRIndex or SQLServerDBRIndex.
 * Both choose by the data center's DatabaseType and do nothing for other types.
 */
using System.Collections.Generic;
using Kingdee.BOS.App.Core.EnvironmentDetect;
using Kingdee.BOS.App.EnvironmentDetect;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.DataBase.IndexRebuild
{
    /// <summary>
    /// 重建索引和更新统计信息
    /// </summary>
    public class DBIndexRebuild : IDBRIndex
    {
        public void Do(Context ctx)
        {
            Logger.Info("BAS", string.Format("数据中心【{0}】重建索引和更新统计信息计划执行。", ctx.DataCenterName));
            DetectorLoggerWriter.Initialize();
            IDataCenterService dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            IDataCenterInfo dataCenterInfo = dataCenterService.GetBusinessDataCenterInfo(ctx.DBId);
            DetectorContext detectorContext = new DetectorContext
            {
                DataCenterInfos = new List<DataBaseInfo>
                {
                    EnvironmentDetectHelper.ConvertDataBase(dataCenterInfo as AbstarctDataCenterInfo, false)
                }
            };
            detectorContext.Paramters.Add("CommandTimeOut", 300);
            EnvironmentDetector detector = new EnvironmentDetector(detectorContext);
            switch (dataCenterInfo.DatabaseType)
            {
                case DatabaseType.Oracle:
                case DatabaseType.ORACLE12C:
                case DatabaseType.ORACLE18C:
                    // Repair items are passed as the enum member names.
                    detector.Repair(new List<string>
                    {
                        DetectionItemEnum.RebuildIndex.ToString(),
                        DetectionItemEnum.UpdateStatistics.ToString()
                    });
                    break;
                case DatabaseType.MSSQL:
                    detector.Repair(new List<string>
                    {
                        DetectionItemEnum.RebuildIndex.ToString()
                    });
                    break;
                default:
                    break;
            }
        }

        public void Reindex(Context ctx, List<string> tableNames)
        {
            IDataCenterService dataCenterService = ServiceFactory.GetService<IDataCenterService>(ctx);
            IDataCenterInfo dataCenterInfo = dataCenterService.GetBusinessDataCenterInfo(ctx.DBId);
            switch (dataCenterInfo.DatabaseType)
            {
                case DatabaseType.Oracle:
                case DatabaseType.ORACLE12C:
                case DatabaseType.ORACLE18C:
                    // A new reindexer per call matters for Oracle, whose batch limit _Scale grows
                    // with each batch an instance builds.
                    OracleDBRIndex oracleReindex = new OracleDBRIndex();
                    oracleReindex.Reindex(ctx, tableNames);
                    break;
                case DatabaseType.MSSQL:
                    SQLServerDBRIndex sqlServerReindex = new SQLServerDBRIndex();
                    sqlServerReindex.Reindex(ctx, tableNames);
                    break;
                default:
                    break;
            }
        }
    }
}
