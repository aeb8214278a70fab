// Stand-in for the platform's Kingdee.BOS.App.Data.DBUtils: runs the SQL on PostgreSQL through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Npgsql;
using NpgsqlTypes;

namespace Kingdee.BOS.App.Data
{
    public static class DBUtils
    {
        private static readonly Regex TopRegex = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*(?<n>[^)]+?)\s*\)|(?<n>\d+|@\w+))\s", RegexOptions.IgnoreCase);

        private static readonly Regex TableFunctionRegex = new Regex(@"\bTABLE\s*\(\s*(?=fn_StrSplit\s*\()", RegexOptions.IgnoreCase);

        // EXISTS ((SELECT b.FID FROM unnest(@p) b(FID)) WHERE ...): the parenthesised cardinality form of StringUtils used as a query.
        private static readonly Regex ExistsCardinalityRegex = new Regex(@"\bEXISTS\s*\(\s*\((SELECT b\.FID FROM unnest\(@\w+\) b\(FID\))\)", RegexOptions.IgnoreCase);

        private static readonly Regex DeleteRegex = new Regex(@"\bDELETE\s+(?!FROM\b)(?=[\w.]+\s+WHERE\b)", RegexOptions.IgnoreCase);

        private static readonly Regex TimestampRegex = new Regex(@"\{ts\s*'([^']*)'\s*\}", RegexOptions.IgnoreCase);

        // DATEDIFF(n, a, b): the bare date part becomes a string for the datediff function of db/00_functions.sql.
        private static readonly Regex DateDiffRegex = new Regex(@"\bDATEDIFF\s*\(\s*([A-Za-z]+)\s*,", RegexOptions.IgnoreCase);

        // Set by the host and the tests, e.g. "Host=127.0.0.1;Username=kd;Password=kd;Database=kd".
        public static string ConnectionString { get; set; }

        internal static NpgsqlConnection OpenConnection()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                throw new InvalidOperationException("DBUtils.ConnectionString is not set.");
            }
            NpgsqlConnection connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        public static int Execute(Context ctx, string strSQL)
        {
            return Execute(ctx, strSQL, (IEnumerable<SqlParam>)null);
        }

        public static int Execute(Context ctx, string strSQL, params SqlParam[] paramList)
        {
            return Execute(ctx, strSQL, (IEnumerable<SqlParam>)paramList);
        }

        public static int Execute(Context ctx, string strSQL, IEnumerable<SqlParam> paramList)
        {
            return Run(cmd => cmd.ExecuteNonQuery(), strSQL, paramList, CommandType.Text, 0, false);
        }

        public static int ExecuteWithTime(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, int commandTimeout)
        {
            return Run(cmd => cmd.ExecuteNonQuery(), strSQL, paramList, CommandType.Text, commandTimeout, false);
        }

        public static int ExecuteWithNewCn(Context ctx, string strSQL, bool newConnection)
        {
            return Run(cmd => cmd.ExecuteNonQuery(), strSQL, null, CommandType.Text, 0, newConnection);
        }

        public static int ExecuteBatch(Context ctx, List<SqlObject> sqlObjects)
        {
            int count = 0;
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                foreach (SqlObject sqlObject in sqlObjects)
                {
                    count += Execute(ctx, sqlObject.Sql, sqlObject.Param);
                }
                scope.Complete();
            }
            return count;
        }

        public static int ExecuteBatch(Context ctx, List<string> sqlArray)
        {
            return ExecuteBatch(ctx, sqlArray, 1);
        }

        public static int ExecuteBatch(Context ctx, List<string> sqlArray, int batchSize)
        {
            return ExecuteBatchWithTime(ctx, sqlArray, batchSize, 0);
        }

        public static int ExecuteBatchWithTime(Context ctx, List<string> sqlArray, int batchSize, int commandTimeout)
        {
            int count = 0;
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                foreach (string sql in sqlArray)
                {
                    count += ExecuteWithTime(ctx, sql, null, commandTimeout);
                }
                scope.Complete();
            }
            return count;
        }

        public static object ExecuteScalar(Context ctx, string strSQL)
        {
            return ExecuteScalar(ctx, strSQL, (IEnumerable<SqlParam>)null);
        }

        public static object ExecuteScalar(Context ctx, string strSQL, params SqlParam[] paramList)
        {
            return ExecuteScalar(ctx, strSQL, (IEnumerable<SqlParam>)paramList);
        }

        public static object ExecuteScalar(Context ctx, string strSQL, List<SqlParam> paramList)
        {
            return ExecuteScalar(ctx, strSQL, (IEnumerable<SqlParam>)paramList);
        }

        public static object ExecuteScalar(Context ctx, string strSQL, IEnumerable<SqlParam> paramList)
        {
            return Run(cmd => cmd.ExecuteScalar(), strSQL, paramList, CommandType.Text, 0, false);
        }

        public static T ExecuteScalar<T>(Context ctx, string strSQL)
        {
            return ExecuteScalar<T>(ctx, strSQL, default(T));
        }

        public static T ExecuteScalar<T>(Context ctx, string strSQL, T defaultValue, params SqlParam[] paramList)
        {
            return ExecuteScalar<T>(ctx, strSQL, defaultValue, (IEnumerable<SqlParam>)paramList);
        }

        public static T ExecuteScalar<T>(Context ctx, string strSQL, T defaultValue, IEnumerable<SqlParam> paramList)
        {
            object value = ExecuteScalar(ctx, strSQL, paramList);
            if (value == null || value is DBNull)
            {
                return defaultValue;
            }
            if (value is T)
            {
                return (T)value;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(object))
            {
                return (T)value;
            }
            if (type == typeof(bool) && value is string)
            {
                string text = ((string)value).Trim();
                return (T)(object)(text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
            }
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL)
        {
            return ExecuteReader(ctx, strSQL, (IEnumerable<SqlParam>)null);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, bool newConnection)
        {
            return ExecuteReader(ctx, strSQL, (IEnumerable<SqlParam>)null);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, SqlParam param, bool newConnection)
        {
            return ExecuteReader(ctx, strSQL, new[] { param });
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, CommandType cmdType, params SqlParam[] paramList)
        {
            return ExecuteReader(ctx, strSQL, paramList, cmdType);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, params SqlParam[] paramList)
        {
            return ExecuteReader(ctx, strSQL, (IEnumerable<SqlParam>)paramList);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, IEnumerable<SqlParam> paramList)
        {
            return ExecuteReader(ctx, strSQL, paramList, CommandType.Text);
        }

        public static IDataReader ExecuteReader(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType, CommandBehavior behavior = CommandBehavior.Default)
        {
            // The rows are read at once, so the connection is free again for the caller's next command.
            return Load(strSQL, paramList, cmdType).CreateDataReader();
        }

        public static IEnumerable<IDataRecord> ExecuteEnumerable(Context ctx, string strSQL, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
        {
            using (DataTableReader reader = Load(strSQL, paramList, cmdType).CreateDataReader())
            {
                while (reader.Read())
                {
                    yield return reader;
                }
            }
        }

        public static DataSet ExecuteDataSet(Context ctx, string strSQL)
        {
            return ExecuteDataSet(ctx, CommandType.Text, strSQL, null);
        }

        public static DataSet ExecuteDataSet(Context ctx, string strSQL, params SqlParam[] paramList)
        {
            return ExecuteDataSet(ctx, CommandType.Text, strSQL, paramList);
        }

        public static DataSet ExecuteDataSet(Context ctx, string strSQL, IEnumerable<SqlParam> paramList)
        {
            return ExecuteDataSet(ctx, CommandType.Text, strSQL, paramList);
        }

        public static void ExecuteDataSet(Context ctx, string strSQL, DataSet dataSet, string tableName, IEnumerable<SqlParam> paramList)
        {
            DataTable table = Load(strSQL, paramList, CommandType.Text);
            table.TableName = tableName;
            dataSet.Tables.Add(table);
        }

        // One table a statement, named by the matching entry of tableNames.
        public static DataSet ExecuteDataSet(Context ctx, List<string> sqlArray, string[] tableNames)
        {
            DataSet dataSet = new DataSet();
            for (int i = 0; i < sqlArray.Count; i++)
            {
                ExecuteDataSet(ctx, sqlArray[i], dataSet, tableNames[i], null);
            }
            return dataSet;
        }

        public static DataSet ExecuteDataSet(Context ctx, CommandType cmdType, string strSQL, IEnumerable<SqlParam> paramList)
        {
            DataSet dataSet = new DataSet();
            foreach (DataTable table in LoadAll(strSQL, paramList, cmdType))
            {
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }

        // Each row becomes a DynamicObject: of the given type (columns it lacks are left out), else of a type made from the columns.
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] commandParameters)
        {
            DataTable table = Load(strSQL, commandParameters, cmdType);
            DynamicObjectType type = dt as DynamicObjectType;
            if (type == null)
            {
                type = new DynamicObjectType("DynamicObject");
                foreach (DataColumn column in table.Columns)
                {
                    Type propertyType;
                    if (propertyTypeMaps == null || !propertyTypeMaps.TryGetValue(column.ColumnName, out propertyType))
                    {
                        propertyType = column.DataType.IsValueType ? typeof(Nullable<>).MakeGenericType(column.DataType) : column.DataType;
                    }
                    type.RegisterSimpleProperty(column.ColumnName, propertyType);
                }
            }
            DynamicObjectCollection rows = new DynamicObjectCollection(type);
            foreach (DataRow row in table.Rows)
            {
                DynamicObject item = (DynamicObject)type.CreateInstance();
                foreach (DataColumn column in table.Columns)
                {
                    DynamicProperty property;
                    if (type.Properties.TryGetValue(column.ColumnName, out property))
                    {
                        object value = row[column];
                        property.SetValue(item, value is DBNull ? null : value);
                    }
                }
                rows.Add(item);
            }
            return rows;
        }

        public static IList<T> ExecuteObject<T>(Context ctx, string strSQL, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] commandParameters)
        {
            return ExecuteDynamicObject(ctx, strSQL, dt, propertyTypeMaps, cmdType, commandParameters).Cast<T>().ToList();
        }

        public static string CreateSessionTemplateTable(Context ctx, string tableName, string fieldsSql)
        {
            string name = (tableName + "_" + Guid.NewGuid().ToString("N").Substring(0, 12)).ToUpperInvariant();
            string fields = Regex.Replace(fieldsSql, @"\bCOLLATE\s+database_default\b", string.Empty, RegexOptions.IgnoreCase);
            fields = Regex.Replace(fields, @"\bn(varchar|char)\b", "$1", RegexOptions.IgnoreCase);
            fields = Regex.Replace(fields, @"\bdatetime\b", "timestamp", RegexOptions.IgnoreCase);
            Execute(ctx, "CREATE TABLE " + name + " " + fields);
            return name;
        }

        public static void CreateSessionTemplateTableIndex(Context ctx, string strSQL)
        {
            Execute(ctx, strSQL);
        }

        public static void DropSessionTemplateTable(Context ctx, string tableName)
        {
            if (!string.IsNullOrWhiteSpace(tableName))
            {
                Execute(ctx, "DROP TABLE IF EXISTS " + tableName);
            }
        }

        public static bool IsExistTable(Context ctx, string tableName)
        {
            return ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = lower(@name)", 0L,
                new SqlParam("@name", KDDbType.String, tableName)) > 0;
        }

        public static bool IsExistView(Context ctx, string viewName)
        {
            return ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM information_schema.views WHERE table_schema = current_schema() AND table_name = lower(@name)", 0L,
                new SqlParam("@name", KDDbType.String, viewName)) > 0;
        }

        public static bool IsExistTableField(Context ctx, string tableName, string fieldName)
        {
            return ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = lower(@name) AND column_name = lower(@field)", 0L,
                new SqlParam("@name", KDDbType.String, tableName), new SqlParam("@field", KDDbType.String, fieldName)) > 0;
        }

        public static void BulkInserts(Context ctx, DataTable table)
        {
            BulkInserts(ctx, string.Empty, string.Empty, table);
        }

        // insertSql names each column as @<column>; without it the rows go to table.TableName. createSql runs first.
        public static void BulkInserts(Context ctx, string insertSql, string createSql, DataTable table)
        {
            if (!string.IsNullOrWhiteSpace(createSql))
            {
                Execute(ctx, createSql);
            }
            if (string.IsNullOrWhiteSpace(insertSql))
            {
                List<DataColumn> columns = table.Columns.Cast<DataColumn>().ToList();
                insertSql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table.TableName,
                    string.Join(",", columns.Select(c => c.ColumnName)), string.Join(",", columns.Select(c => "@" + c.ColumnName)));
            }
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    List<SqlParam> paramList = table.Columns.Cast<DataColumn>()
                        .Select(c => new SqlParam("@" + c.ColumnName, KDDbType.Object, row[c]))
                        .ToList();
                    Execute(ctx, insertSql, paramList);
                }
                scope.Complete();
            }
        }

        public static void BulkCopy(Context ctx, DataTable table)
        {
            BulkCopy(ctx, string.Empty, table, true);
        }

        public static void BulkCopy(Context ctx, DataTable table, bool useTransaction)
        {
            BulkCopy(ctx, string.Empty, table, useTransaction);
        }

        public static void BulkCopy(Context ctx, string createSql, DataTable table, bool useTransaction)
        {
            BulkInserts(ctx, string.Empty, createSql, table);
        }

        // For each row of the table: UPDATE <table> SET <set fields> WHERE <where fields>, values from the row's columns.
        public static int BatchUpdate(Context ctx, BatchSqlParam batchParam, string moreFilter = "")
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ").Append(batchParam.TableName).Append(" SET ");
            sql.Append(string.Join(", ", batchParam.SetExpressions.Select((e, i) => e.FieldName + " = @S" + i)));
            sql.Append(" WHERE ");
            sql.Append(string.Join(" AND ", batchParam.WhereExpressions.Select((e, i) => e.FieldName + " " + (string.IsNullOrWhiteSpace(e.Operator) ? "=" : e.Operator) + " @W" + i)));
            if (!string.IsNullOrWhiteSpace(batchParam.Filter))
            {
                sql.Append(" AND (").Append(batchParam.Filter).Append(")");
            }
            if (!string.IsNullOrWhiteSpace(moreFilter))
            {
                sql.Append(" AND (").Append(moreFilter).Append(")");
            }
            int count = 0;
            using (KDTransactionScope scope = new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                foreach (DataRow row in batchParam.Table.Rows)
                {
                    List<SqlParam> paramList = new List<SqlParam>();
                    paramList.AddRange(batchParam.SetExpressions.Select((e, i) => new SqlParam("@S" + i, e.DbType, row[e.ColumnName])));
                    paramList.AddRange(batchParam.WhereExpressions.Select((e, i) => new SqlParam("@W" + i, e.DbType, row[e.ColumnName])));
                    count += Execute(ctx, sql.ToString(), paramList);
                }
                scope.Complete();
            }
            return count;
        }

        public static string GetColumnType(int providerType, DatabaseType databaseType)
        {
            throw new NotSupportedException("stand-in: DBUtils.GetColumnType");
        }

        private static T Run<T>(Func<NpgsqlCommand, T> action, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType, int commandTimeout, bool newConnection)
        {
            NpgsqlTransaction transaction = newConnection ? null : KDTransactionScope.CurrentTransaction;
            NpgsqlConnection connection = transaction != null ? transaction.Connection : OpenConnection();
            try
            {
                using (NpgsqlCommand command = CreateCommand(connection, transaction, strSQL, paramList, cmdType))
                {
                    if (commandTimeout > 0)
                    {
                        command.CommandTimeout = commandTimeout;
                    }
                    // In a transaction a failed statement is undone alone, as SQL Server does, so the caller may go on.
                    if (transaction != null)
                    {
                        transaction.Save("kd_statement");
                    }
                    try
                    {
                        T result = action(command);
                        if (transaction != null)
                        {
                            transaction.Release("kd_statement");
                        }
                        return result;
                    }
                    catch (PostgresException ex)
                    {
                        if (transaction != null)
                        {
                            transaction.Rollback("kd_statement");
                        }
                        throw new KDExceptionDatabase(ex.SqlState, ex.MessageText, command.CommandText, ex);
                    }
                }
            }
            finally
            {
                if (transaction == null)
                {
                    connection.Dispose();
                }
            }
        }

        private static DataTable Load(string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            return LoadAll(strSQL, paramList, cmdType).FirstOrDefault() ?? new DataTable();
        }

        private static List<DataTable> LoadAll(string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            return Run(command =>
            {
                List<DataTable> tables = new List<DataTable>();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                        {
                            continue;
                        }
                        DataTable table = new DataTable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = SourceName(command.CommandText, reader.GetName(i));
                            string columnName = name;
                            for (int n = 1; table.Columns.Contains(columnName); n++)
                            {
                                columnName = name + n;
                            }
                            table.Columns.Add(columnName, reader.GetFieldType(i));
                        }
                        object[] values = new object[reader.FieldCount];
                        table.BeginLoadData();
                        while (reader.Read())
                        {
                            reader.GetValues(values);
                            table.LoadDataRow(values, true);
                        }
                        table.EndLoadData();
                        tables.Add(table);
                    }
                    while (reader.NextResult());
                }
                return tables;
            }, strSQL, paramList, cmdType, 0, false);
        }

        // PostgreSQL answers column names in lower case; take the spelling the SQL gives them, where it names them.
        private static string SourceName(string sql, string name)
        {
            Match match = Regex.Match(sql, @"(?<![\w@])" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : name;
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection connection, NpgsqlTransaction transaction, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            NpgsqlCommand command = new NpgsqlCommand(Rewrite(strSQL), connection, transaction);
            command.CommandType = cmdType;
            if (paramList != null)
            {
                foreach (SqlParam param in paramList.Where(p => p != null))
                {
                    command.Parameters.Add(ToParameter(param));
                }
            }
            return command;
        }

        // The SQL Server forms that no database function can carry: SELECT TOP n, TABLE(fn_StrSplit(...)), DELETE without FROM, DATEDIFF's bare date part, EXISTS over the parenthesised cardinality form and {ts'...'}.
        internal static string Rewrite(string sql)
        {
            sql = DeleteRegex.Replace(sql, "DELETE FROM ");
            sql = TimestampRegex.Replace(sql, "TIMESTAMP '$1'");
            sql = DateDiffRegex.Replace(sql, "datediff('$1',");
            sql = ExistsCardinalityRegex.Replace(sql, "EXISTS ($1");
            Match match;
            while ((match = TopRegex.Match(sql)).Success)
            {
                string limit = " LIMIT " + match.Groups["n"].Value;
                int end = FindEnd(sql, match.Index + match.Length);
                sql = sql.Substring(0, end) + limit + sql.Substring(end);
                sql = sql.Substring(0, match.Index) + "SELECT" + match.Groups[1].Value + " " + sql.Substring(match.Index + match.Length);
            }
            while ((match = TableFunctionRegex.Match(sql)).Success)
            {
                int open = sql.IndexOf('(', match.Index);
                int close = FindEnd(sql, open + 1);
                sql = sql.Substring(0, match.Index) + sql.Substring(match.Index + match.Length, close - match.Index - match.Length) + sql.Substring(close + 1);
            }
            return sql;
        }

        // The position of the ')' closing the level that start is in, or of the statement's end.
        private static int FindEnd(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    i = sql.IndexOf('\'', i + 1);
                    if (i < 0)
                    {
                        return sql.Length;
                    }
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    if (depth == 0)
                    {
                        return i;
                    }
                    depth--;
                }
                else if (c == ';' && depth == 0)
                {
                    return i;
                }
            }
            return sql.TrimEnd().Length;
        }

        private static NpgsqlParameter ToParameter(SqlParam param)
        {
            NpgsqlParameter parameter = new NpgsqlParameter();
            parameter.ParameterName = param.Name;
            parameter.Direction = param.Direction;
            object value = param.Value;
            if (value == null || value is DBNull)
            {
                parameter.Value = DBNull.Value;
                return parameter;
            }
            switch (param.KDDbType)
            {
                case KDDbType.Int16:
                case KDDbType.Int32:
                case KDDbType.Integer:
                    parameter.NpgsqlDbType = NpgsqlDbType.Integer;
                    parameter.Value = Convert.ToInt32(value is char ? value.ToString() : value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Int64:
                case KDDbType.BigInt:
                    parameter.NpgsqlDbType = NpgsqlDbType.Bigint;
                    parameter.Value = Convert.ToInt64(value is char ? value.ToString() : value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Decimal:
                    parameter.NpgsqlDbType = NpgsqlDbType.Numeric;
                    parameter.Value = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Boolean:
                    parameter.NpgsqlDbType = NpgsqlDbType.Boolean;
                    parameter.Value = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Byte:
                    parameter.NpgsqlDbType = NpgsqlDbType.Smallint;
                    parameter.Value = Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Date:
                case KDDbType.DateTime:
                case KDDbType.DATETIME:
                    parameter.NpgsqlDbType = NpgsqlDbType.Timestamp;
                    parameter.Value = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    break;
                case KDDbType.Binary:
                    parameter.NpgsqlDbType = NpgsqlDbType.Bytea;
                    parameter.Value = value;
                    break;
                case KDDbType.udt_inttable:
                case KDDbType.Udt_IntList:
                case KDDbType.Int64Array:
                case KDDbType.BigIntArray:
                    parameter.NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Bigint;
                    parameter.Value = Items(value).Select(v => Convert.ToInt64(v, CultureInfo.InvariantCulture)).ToArray();
                    break;
                case KDDbType.udt_varchartable:
                case KDDbType.udt_nvarchartable:
                case KDDbType.Udt_VarcharList:
                case KDDbType.StringArray:
                case KDDbType.AnsiStringArray:
                case KDDbType.AnsiStringArray10000:
                case KDDbType.Udt:
                case KDDbType.Structured:
                    parameter.NpgsqlDbType = NpgsqlDbType.Array | NpgsqlDbType.Text;
                    parameter.Value = Items(value).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
                    break;
                case KDDbType.Object:
                    if (value is string || value is char)
                    {
                        goto default;
                    }
                    parameter.Value = value;
                    break;
                default:
                    // Texts go untyped, so the server takes the type from where the value is used, as SQL Server converts.
                    parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
                    parameter.Value = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }
            return parameter;
        }

        private static IEnumerable<object> Items(object value)
        {
            if (value is string)
            {
                return ((string)value).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            IEnumerable items = value as IEnumerable;
            return items == null ? new[] { value } : items.Cast<object>();
        }
    }
}
