// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.ListSqlBuilderDirectSQL: builds the SQL of a form's list (its query's columns,
// the filter and the data rule), the way ListSqlBuilderDT does.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class ListSqlBuilderDirectSQL
    {
        public ListSqlBuilderDirectSQL(Context ctx, QueryInfo queryInfo, SqlBuilderParameter parameter)
        {
            this.Context = ctx;
            this.QueryInfo = queryInfo;
            this.Parameter = parameter;
            _builder = new ListSqlBuilderDT(ctx, queryInfo, parameter, null);
        }

        private readonly ListSqlBuilderDT _builder;

        public Context Context { get; private set; }

        public QueryInfo QueryInfo { get; private set; }

        public SqlBuilderParameter Parameter { get; private set; }

        public List<SqlParam> SqlParams
        {
            get { return this.Parameter.SqlParams ?? new List<SqlParam>(); }
        }

        // The type of the rows the list SQL reads.
        public DynamicObjectType DynamicObjectType
        {
            get { return _builder.DynamicObjectType; }
        }

        // The list's statements (one here); sql is given the first.
        public string[] BuildSqlForList(ref string sql)
        {
            sql = _builder.BuildSqlForQuery();
            return new[] { sql };
        }
    }
}
