// Stand-in for the platform's Kingdee.BOS.App.Data.BatchSqlParam: a row-by-row UPDATE of a table from a DataTable, for DBUtils.BatchUpdate.
using System.Collections.Generic;
using System.Data;

namespace Kingdee.BOS.App.Data
{
    public class BatchSqlParam
    {
        public BatchSqlParam(string tableName, DataTable table, string filter = "")
        {
            this.TableName = tableName;
            this.Table = table;
            this.Filter = filter;
        }

        public string TableName { get; set; }

        public DataTable Table { get; set; }

        public string Filter { get; set; }

        public List<Expression> SetExpressions { get; } = new List<Expression>();

        public List<Expression> WhereExpressions { get; } = new List<Expression>();

        public void AddSetExpression(string fieldName, KDDbType dbType, string columnName)
        {
            this.SetExpressions.Add(new Expression { FieldName = fieldName, DbType = dbType, ColumnName = columnName });
        }

        public void AddWhereExpression(string fieldName, KDDbType dbType, string columnName, string compareOperator = "")
        {
            this.WhereExpressions.Add(new Expression { FieldName = fieldName, DbType = dbType, ColumnName = columnName, Operator = compareOperator });
        }

        public class Expression
        {
            public string FieldName { get; set; }

            public KDDbType DbType { get; set; }

            public string ColumnName { get; set; }

            public string Operator { get; set; }
        }
    }
}
