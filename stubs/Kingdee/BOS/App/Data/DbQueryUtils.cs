// Stand-in for the platform's Kingdee.BOS.App.Data.DbQueryUtils: small helpers about the database kind and query text.
namespace Kingdee.BOS.App.Data
{
    public static class DbQueryUtils
    {
        public static bool IsOracleDb(Context ctx)
        {
            switch (ctx.DatabaseType)
            {
                case DatabaseType.Oracle:
                case DatabaseType.Oracle9:
                case DatabaseType.Oracle10:
                case DatabaseType.ORACLE12C:
                case DatabaseType.ORACLE18C:
                case DatabaseType.Oracle_Inner:
                case DatabaseType.Oracle_OEM:
                case DatabaseType.OracleServiceName:
                case DatabaseType.OracleDBName:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsSqlServerDb(Context ctx)
        {
            return ctx.DatabaseType == DatabaseType.MS_SQL_Server || ctx.DatabaseType == DatabaseType.MS_SQL_Server_Inner;
        }

        // Parallel-query hints are an Oracle matter; elsewhere the query stays as it is.
        public static string OptimizeSelectSQL(Context ctx, string sql, bool isParallelQuery)
        {
            return sql;
        }

        public static string RemoveSqlEndSemicolon(string sql)
        {
            return sql == null ? null : sql.TrimEnd().TrimEnd(';');
        }
    }
}
