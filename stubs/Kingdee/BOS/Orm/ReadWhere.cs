// Stand-in for the platform's Kingdee.BOS.Orm.ReadWhere: a where clause and its parameters for IDataManager.Read.
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata;

namespace Kingdee.BOS.Orm
{
    public class ReadWhere
    {
        public ReadWhere(string whereSql, List<ISqlParam> sqlParams)
        {
            this.WhereSql = whereSql;
            this.SqlParams = sqlParams ?? new List<ISqlParam>();
        }

        public string WhereSql { get; private set; }

        public List<ISqlParam> SqlParams { get; private set; }
    }
}
