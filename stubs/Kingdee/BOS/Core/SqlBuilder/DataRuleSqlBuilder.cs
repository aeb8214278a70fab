// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.DataRuleSqlBuilder: turns a data rule into a test that the main query's key is among the keys the rule keeps.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class DataRuleSqlBuilder : DynamicSqlBuilder
    {
        private readonly List<EntityTable> _mainTables;

        public DataRuleSqlBuilder(Context context, QueryInfo queryInfo, SqlBuilderParameter parameter, List<EntityTable> mainTables)
            : base(context, queryInfo, string.Join(" AND ", new[] { parameter.DataRuleFilterString, parameter.BaseDataRuleFilterObject == null ? null : parameter.BaseDataRuleFilterObject.Filter }
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => "(" + s + ")")), null, parameter.SelectedFieldKeys.Select(k => new SelectorItemInfo(k)).ToList())
        {
            this._mainTables = mainTables ?? new List<EntityTable>();
            this.SqlParams = parameter.SqlParams;
        }

        // "<main key> IN (SELECT <key> FROM … WHERE <rule>)".
        public string BuildSubSqlForQuery()
        {
            EntityTable main = this._mainTables.OrderBy(t => t.Seq).FirstOrDefault() ?? this.QueryInfo.EntityTables.First();
            return main.PkFullFieldName + " IN (" + this.BuildSqlForQuery() + ")";
        }
    }
}
