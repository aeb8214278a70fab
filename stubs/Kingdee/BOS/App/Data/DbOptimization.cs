// Stand-in for the platform's Kingdee.BOS.App.Data.DbOptimization: the maintenance scripts made for a set of tables.
using System.Collections.Generic;

namespace Kingdee.BOS.App.Data
{
    public class DbOptimization
    {
        public List<string> ReindexSql { get; set; }

        public List<string> StatisticsSql { get; set; }

        public List<string> FramentReorgnizeSql { get; set; }
    }
}
