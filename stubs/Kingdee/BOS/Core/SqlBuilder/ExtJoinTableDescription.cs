// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.ExtJoinTableDescription: an extra table a query joins, on one of its fields.
namespace Kingdee.BOS.Core.SqlBuilder
{
    public class ExtJoinTableDescription
    {
        public string TableName { get; set; }

        public string TableNameAs { get; set; }

        public string FieldName { get; set; }

        public string ScourceKey { get; set; }

        public string FilterClauseWihtKey { get; set; }

        // An extra table keeps only the rows it matches (the callers join their tables of ids so), unless the caller says otherwise.
        public QueryBuilderParemeter.JoinOption JoinOption { get; set; } = QueryBuilderParemeter.JoinOption.Inner;

        public bool JoinFirst { get; set; }
    }
}
