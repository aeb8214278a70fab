// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.ExtJoinTableDescription: an extra table a query joins, on one of its fields; an inner join
// unless the caller asks otherwise, as the code's callers join a set of ids to keep only those rows.
namespace Kingdee.BOS.Core.SqlBuilder
{
    public class ExtJoinTableDescription
    {
        public string TableName { get; set; }

        public string TableNameAs { get; set; }

        public string FieldName { get; set; }

        public string ScourceKey { get; set; }

        public string FilterClauseWihtKey { get; set; }

        public QueryBuilderParemeter.JoinOption JoinOption { get; set; } = QueryBuilderParemeter.JoinOption.Inner;

        public bool JoinFirst { get; set; }
    }
}
