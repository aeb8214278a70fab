// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.SqlBuilderParameter: the fields, tables and filters a SQL builder is asked for.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class SqlBuilderParameter
    {
        public SqlBuilderParameter()
        {
            this.SelectedFieldKeys = new List<string>();
            this.SqlParams = new List<SqlParam>();
        }

        public List<string> SelectedFieldKeys { get; set; }

        public List<EntityTable> SelectEntityTables { get; set; }

        public string FilterClauseWihtKey { get; set; }

        public string DataRuleFilterString { get; set; }

        public bool IsEnabledDetialDRForList { get; set; }

        public Permission.Objects.BaseDataRuleFilterObject BaseDataRuleFilterObject { get; set; }

        public List<SqlParam> SqlParams { get; set; }
    }
}
