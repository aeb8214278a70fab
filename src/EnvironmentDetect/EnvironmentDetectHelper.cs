/*
 * Converts a data center description into the database info type used by environment detection.
 * SQL Server centers map to SqlServerDataBaseInfo, which also carries the database entity and the
 * Windows user flag. Oracle, Mysql, Kingbase and PostgreSQL centers map through the Oracle types,
 * and any other database type throws NotImplementedException.
 */
using System;
using Kingdee.BOS.DataCenterInfo;
using Kingdee.BOS.App.EnvironmentDetect;

namespace Kingdee.BOS.App.Core.EnvironmentDetect
{
    public class EnvironmentDetectHelper
    {
        public static DataBaseInfo ConvertDataBase(AbstarctDataCenterInfo dataCenter, bool isPsdDecode = false)
        {
                if (dataCenter.DatabaseType == Kingdee.BOS.DatabaseType.SQLServer)
                {
                    // The as-cast relies on a SQLServer DatabaseType meaning the object is a
                    // SqlServerDataCenterInfo.
                    var d = dataCenter as SqlServerDataCenterInfo;
                    var d1 = new SqlServerDataBaseInfo();
                    d1.AcctType = d.AcctType;
                    d1.DatabaseEntity = d.DatabaseEntity;
                    d1.DBAPassword = d.DBAPassword;
                    d1.DBAUser = d.DBAUser;
                    d1.ServerInstance = d.ServerInstance;
                    d1.SysTimeZone = d.SysTimeZone;
                    d1.User = d.User;
                    d1.Password =d.Password;
    				d1.IsWindiwsUser = d.IsWindiwsUser;
                    return d1;
                }
                else if (dataCenter.DatabaseType == Kingdee.BOS.DatabaseType.Oracle || dataCenter.DatabaseType == Kingdee.BOS.DatabaseType.Mysql
                    || dataCenter.DatabaseType == Kingdee.BOS.DatabaseType.Kingbase || dataCenter.DatabaseType == Kingdee.BOS.DatabaseType.PostgreSQL)
                {
                    // Four database types share this branch: each is read as OracleDataCenterInfo
                    // and copied into OracleDataBaseInfo, so all receive the same fields and none
                    // gets DatabaseEntity.
                    var d = dataCenter as OracleDataCenterInfo;
                    var d1 = new OracleDataBaseInfo();
                    d1.AcctType = d.AcctType;
                    d1.DBAPassword = d.DBAPassword;
                    d1.DBAUser = d.DBAUser;
                    d1.ServerInstance = d.ServerInstance;
                    d1.SysTimeZone = d.SysTimeZone;
                    d1.User = d.User;
                    d1.Password = d.Password;
                    return d1;
                }
                else
                {
                    throw new NotImplementedException("the DatabaseType");
                }
            
        }
    }
}
