// Stand-in for the platform's log service (Kingdee.BOS.Contracts.ILogService): writes each operation log entry to T_BAS_OPERATELOG.
namespace Kingdee.BOS.App.Services
{
    using System;
    using System.Collections.Generic;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Log;

    public class LogService : ILogService
    {
        private const string InsertSql = "INSERT INTO T_BAS_OPERATELOG (FUSERID, FDATETIME, FOBJECTTYPEID, FSUBSYSTEMID, FOPERATENAME, FDESCRIPTION, FPKVALUE, FBIZORGID, FENCODEID, FENVIRONMENT, FIPADDRESS, FCOMPUTERNAME) "
            + "VALUES (@FUSERID, @FDATETIME, @FOBJECTTYPEID, @FSUBSYSTEMID, @FOPERATENAME, @FDESCRIPTION, @FPKVALUE, @FBIZORGID, @FENCODEID, @FENVIRONMENT, @FIPADDRESS, @FCOMPUTERNAME)";

        public void WriteLog(Context ctx, LogObject logObject)
        {
            this.BatchWriteLog(ctx, new List<LogObject> { logObject });
        }

        public void BatchWriteLog(Context ctx, List<LogObject> logObjects)
        {
            DateTime now = DateTime.Now;
            foreach (LogObject log in logObjects)
            {
                DBUtils.Execute(ctx, InsertSql,
                    new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                    new SqlParam("@FDATETIME", KDDbType.DateTime, now),
                    new SqlParam("@FOBJECTTYPEID", KDDbType.String, log.ObjectTypeId ?? string.Empty),
                    new SqlParam("@FSUBSYSTEMID", KDDbType.String, log.SubSystemId ?? string.Empty),
                    new SqlParam("@FOPERATENAME", KDDbType.String, log.OperateName ?? string.Empty),
                    new SqlParam("@FDESCRIPTION", KDDbType.String, log.Description ?? string.Empty),
                    new SqlParam("@FPKVALUE", KDDbType.String, log.pkValue ?? string.Empty),
                    new SqlParam("@FBIZORGID", KDDbType.Int64, log.BizOrgId),
                    new SqlParam("@FENCODEID", KDDbType.String, log.EncodeId ?? string.Empty),
                    new SqlParam("@FENVIRONMENT", KDDbType.String, log.Environment.ToString()),
                    new SqlParam("@FIPADDRESS", KDDbType.String, ctx.IpAddress ?? string.Empty),
                    new SqlParam("@FCOMPUTERNAME", KDDbType.String, ctx.ComputerName ?? string.Empty));
            }
        }
    }
}
