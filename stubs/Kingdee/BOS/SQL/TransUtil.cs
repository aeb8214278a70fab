// Stand-in for the platform's Kingdee.BOS.SQL.TransUtil: turns the code's SQL into the form the database runs (PostgreSQL here, whatever type is asked).
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.SQL
{
    public static class TransUtil
    {
        public static string Translate(string sql, int databaseType)
        {
            return sql == null ? null : DBUtils.Rewrite(sql);
        }
    }
}
