// Stand-in for the platform's Kingdee.BOS.Core.DbSchema.DbSqlInfo: a KSQL statement and its translation into one database's dialect.
namespace Kingdee.BOS.Core.DbSchema
{
    public class DbSqlInfo
    {
        public string Ksql { get; set; }

        public int TranslateDbType { get; set; }

        public string SqlResult { get; set; }
    }
}
