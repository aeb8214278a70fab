// Stand-in for the platform's Kingdee.BOS.App.Data.SqlObject: one SQL statement with its parameters, for DBUtils.ExecuteBatch.
using System.Collections.Generic;

namespace Kingdee.BOS.App.Data
{
    public class SqlObject
    {
        public SqlObject(string sql, params SqlParam[] param)
            : this(sql, new List<SqlParam>(param ?? new SqlParam[0]))
        {
        }

        public SqlObject(string sql, List<SqlParam> param)
        {
            this.Sql = sql;
            this.Param = param ?? new List<SqlParam>();
        }

        public string Sql { get; set; }

        public List<SqlParam> Param { get; set; }
    }
}
