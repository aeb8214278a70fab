// Stand-in for the platform's Kingdee.BOS.Core.Report.SQLDataSource: the SQL of a SQL report and the keywords its filter fills in.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Report
{
    public class SQLDataSource
    {
        public string SQL { get; set; }

        // The database kind the SQL is written for (1 SQL Server, 2 Oracle, 3 MySQL).
        public int SQLType { get; set; }

        public bool IsStoredProc { get; set; }

        public List<RptFilterGridField> FieldList { get; set; }

        public List<RptKeyWordField> KeyWordList { get; set; } = new List<RptKeyWordField>();
    }
}
