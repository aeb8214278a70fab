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
using Npgsql.Schema;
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
        // DELETE T FROM T t1 JOIN U t2 ON c WHERE w: PostgreSQL joins the other table with USING, its condition joined to the WHERE.
        private static readonly Regex DeleteJoinRegex = new Regex(@"\bDELETE\s+([\w.]+)\s+FROM\s+\1\s+(\w+)\s+(?:INNER\s+)?JOIN\s+([\w.]+)\s+(\w+)\s+ON\s+(.*?)\s+WHERE\s+", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // UPDATE T SET s FROM T t1 JOIN U t2 ON c [WHERE w]: on SQL Server the FROM's T is the updated table; PostgreSQL would join a second T, so T takes
        // the alias and the other table's condition goes to the WHERE.
        private static readonly Regex UpdateJoinRegex = new Regex(@"\bUPDATE\s+([\w.]+)\s+SET\s+([^;]*?)\s+FROM\s+\1\s+(\w+)\s+(?:INNER\s+)?JOIN\s+([\w.]+)\s+(\w+)\s+ON\s+([^;]*?)(?:\s+WHERE\s+([^;]*?))?\s*(?=;|$)", RegexOptions.IgnoreCase);

        // UPDATE T [alias] SET T.a = ...: PostgreSQL names the SET columns without their table.
        private static readonly Regex UpdateQualifiedSetRegex = new Regex(@"\bUPDATE\s+([\w.]+)(?:\s+(?!SET\b)(\w+))?\s+SET\s+(?=(?:\1|\2)\.\w+\s*=)", RegexOptions.IgnoreCase);

        // The SQL Server table hint WITH(NOLOCK): PostgreSQL's readers never wait for writers.
        private static readonly Regex NoLockRegex = new Regex(@"\s*\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);

        // Oracle's <sequence>.NEXTVAL [FROM DUAL] is nextval('<sequence>').
        private static readonly Regex NextvalRegex = new Regex(@"\b(\w+)\.NEXTVAL\b(\s+FROM\s+DUAL\b)?", RegexOptions.IgnoreCase);

        // SQL Server's SELECT alias = value that selects from no table (SELECT FIsExist = 1 WHERE EXISTS(...)): SELECT value AS alias.
        private static readonly Regex SelectAliasRegex = new Regex(@"^(\s*SELECT)\s+(\w+)\s*=\s*(\d+)\s+(?=WHERE\b)", RegexOptions.IgnoreCase);

        private static readonly Regex TimestampRegex = new Regex(@"\{ts\s*'([^']*)'\s*\}", RegexOptions.IgnoreCase);

        // DATEDIFF(n, a, b): the bare date part becomes a string for the datediff function of db/00_functions.sql; DATEDIFF(a, b) names no part.
        private static readonly Regex DateDiffRegex = new Regex(@"\bDATEDIFF\s*\(\s*(year|yyyy|yy|quarter|qq|q|month|mm|m|dayofyear|dy|y|day|dd|d|week|wk|ww|hour|hh|minute|mi|n|second|ss|s|millisecond|ms)\s*,", RegexOptions.IgnoreCase);

        // CONVERT(type, value[, style]) of SQL Server is CAST(value AS type).
        private static readonly Regex ConvertRegex = new Regex(@"\bCONVERT\s*\(\s*((?:N?VARCHAR|N?CHAR|DATETIME|DATE|INT|BIGINT|SMALLINT|DECIMAL|NUMERIC|FLOAT)\b(?:\s*\([^()]*\))?)\s*,", RegexOptions.IgnoreCase);

        private static readonly Regex InsertRegex = new Regex(@"\bINSERT\s+(?!INTO\b)(?=[\w#""])", RegexOptions.IgnoreCase);

        private static readonly Regex BracketRegex = new Regex(@"\[([A-Za-z_][^\[\]]*)\]");

        // INFORMATION_SCHEMA.TABLES: the view of db/00_functions.sql that compares names as SQL Server does.
        private static readonly Regex InformationTablesRegex = new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase);

        private static readonly Regex MinusRegex = new Regex(@"\bMINUS\b", RegexOptions.IgnoreCase);

        private static readonly Regex SysdateRegex = new Regex(@"\bSYSDATE\b(?!\s*\()", RegexOptions.IgnoreCase);

        // An Oracle anonymous block DECLARE ... BEGIN ... END; runs as a PL/pgSQL DO block.
        private static readonly Regex AnonymousBlockRegex = new Regex(@"^\s*(?:/\*dialect\*/)?\s*(DECLARE\b.*\bBEGIN\b.*\bEND\s*;)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Oracle's statistics call on a table, BEGIN dbms_stats.gather_table_stats(owner, 'T', ...); END;, is PostgreSQL's ANALYZE T.
        private static readonly Regex GatherStatsRegex = new Regex(@"^\s*(?:/\*dialect\*/)?\s*BEGIN\s+dbms_stats\.gather_table_stats\s*\(\s*\w+\s*,\s*'(\w+)'.*\bEND\s*;\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly Regex ExecuteImmediateRegex = new Regex(@"\bEXECUTE\s+IMMEDIATE\b", RegexOptions.IgnoreCase);

        private static readonly Regex PlsIntegerRegex = new Regex(@"\bPLS_INTEGER\b", RegexOptions.IgnoreCase);

        private static readonly Regex PurgeRegex = new Regex(@"(\bDROP\s+TABLE\s+[\w.]+)\s+PURGE\b", RegexOptions.IgnoreCase);

        // WITH name [(columns)] AS ( without RECURSIVE.
        private static readonly Regex WithRegex = new Regex(@"\bWITH\s+(?!RECURSIVE\b)(\w+)\s*(\([^()]*\))?\s*AS\s*\(", RegexOptions.IgnoreCase);

        private static readonly Regex RowNumRegex = new Regex(@"\s*\b(?<where>WHERE|AND)\s+ROWNUM\s*(?<op><=|<|=)\s*(?<n>\d+)(?<and>\s+AND\b)?", RegexOptions.IgnoreCase);

        private static readonly Regex SubstrRegex = new Regex(@"\bSUBSTR\s*\(", RegexOptions.IgnoreCase);

        private static readonly Regex FromSubqueryRegex = new Regex(@"\bFROM\s*\((?=\s*SELECT\b)", RegexOptions.IgnoreCase);

        // The SQL Server and KSQL column types PostgreSQL names otherwise.
        private static readonly Regex TypeNameRegex = new Regex(@"\b(N?VARCHAR\s*\(\s*MAX\s*\)|NVARCHAR|NCHAR|NTEXT|N?CLOB|DATETIME|IMAGE|BLOB)\b", RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, string> SqlServerTypes = new Dictionary<string, string>
        {
            { "VARCHAR(MAX)", "TEXT" }, { "NVARCHAR(MAX)", "TEXT" }, { "NVARCHAR", "VARCHAR" }, { "NCHAR", "CHAR" }, { "NTEXT", "TEXT" }, { "CLOB", "TEXT" }, { "NCLOB", "TEXT" },
            { "DATETIME", "TIMESTAMP" }, { "IMAGE", "BYTEA" }, { "BLOB", "BYTEA" }
        };

        private static readonly Regex IdentityRegex = new Regex(@"\bIDENTITY\s*\(\s*(\d+)\s*,\s*(\d+)\s*\)", RegexOptions.IgnoreCase);

        private static readonly Regex DropIndexRegex = new Regex(@"\bDROP\s+INDEX\s+\w+\.(\w+)", RegexOptions.IgnoreCase);

        private static readonly Regex AlterAddRegex = new Regex(@"(\bALTER\s+TABLE\s+[\w.]+)\s+ADD\s*\((.*)\)(?=\s*;?\s*$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // EXEC procedure 'a', 'b': a procedure of db/ called with its arguments.
        private static readonly Regex ExecRegex = new Regex(@"^\s*EXEC(?:UTE)?\s+(?!IMMEDIATE\b)(\w+)\s+(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // MERGE INTO table alias ... UPDATE SET alias.column = ...: PostgreSQL names the target's columns in SET without the alias.
        private static readonly Regex MergeAliasRegex = new Regex(@"\bMERGE\s+INTO\s+[\w.]+\s+(?:AS\s+)?(?!USING\b)(\w+)", RegexOptions.IgnoreCase);

        private static readonly Regex ConnectByRegex = new Regex(@"\bCONNECT\s+BY\s+(NOCYCLE\s+)?PRIOR\b", RegexOptions.IgnoreCase);

        // Words that begin a statement of a T-SQL batch where they begin a line, and the words that end an IF's condition.
        private static readonly Regex StatementStartRegex = new Regex(@"^(INSERT|UPDATE|DELETE|TRUNCATE|DROP|CREATE|ALTER|EXEC|EXECUTE|MERGE)$", RegexOptions.IgnoreCase);

        private static readonly Regex ConditionEndRegex = new Regex(@"^(BEGIN|SELECT|WITH|SET|IF|DECLARE|PRINT|RETURN)$", RegexOptions.IgnoreCase);

        // IF in DROP TABLE IF EXISTS, ADD COLUMN IF NOT EXISTS and the like belongs to the statement.
        private static readonly Regex IfOfDdlRegex = new Regex(@"\b(TABLE|INDEX|VIEW|SEQUENCE|COLUMN|SCHEMA|EXTENSION|FUNCTION|TRIGGER|CONSTRAINT|TYPE|DATABASE|ROLE)\s*$", RegexOptions.IgnoreCase);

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
            return Run(ctx, cmd => cmd.ExecuteNonQuery(), strSQL, paramList, CommandType.Text, 0, false);
        }

        public static int ExecuteWithTime(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, int commandTimeout)
        {
            return Run(ctx, cmd => cmd.ExecuteNonQuery(), strSQL, paramList, CommandType.Text, commandTimeout, false);
        }

        public static int ExecuteWithNewCn(Context ctx, string strSQL, bool newConnection)
        {
            return Run(ctx, cmd => cmd.ExecuteNonQuery(), strSQL, null, CommandType.Text, 0, newConnection);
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
            return Run(ctx, cmd => cmd.ExecuteScalar(), strSQL, paramList, CommandType.Text, 0, false);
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
            return new SchemaReader(Load(ctx, strSQL, paramList, cmdType).CreateDataReader(), () => GetSchemaTable(ctx, strSQL, paramList, cmdType));
        }

        public static IEnumerable<IDataRecord> ExecuteEnumerable(Context ctx, string strSQL, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
        {
            using (DataTableReader reader = Load(ctx, strSQL, paramList, cmdType).CreateDataReader())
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
            DataTable table = Load(ctx, strSQL, paramList, CommandType.Text);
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
            foreach (DataTable table in LoadAll(ctx, strSQL, paramList, cmdType))
            {
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }

        // Each row becomes a DynamicObject: of the given type (columns it lacks are left out), else of a type made from the columns.
        public static DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] commandParameters)
        {
            DataTable table = Load(ctx, strSQL, commandParameters, cmdType);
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

        // A session table's index names need only be unique on their table, as the platform's session tables are each one session's own;
        // PostgreSQL names indexes once a schema, so the index takes a name of its own table's making.
        public static void CreateSessionTemplateTableIndex(Context ctx, string strSQL)
        {
            Execute(ctx, Regex.Replace(strSQL, @"^(\s*CREATE\s+(?:UNIQUE\s+)?(?:NON)?(?:CLUSTERED\s+)?INDEX)\s+\w+(?=\s+ON\b)", "$1", RegexOptions.IgnoreCase));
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

        // A bulk copy: the rows go to table.TableName by column name; insertSql, naming each column as @<column>, serves a table without a name
        // (a session table's rows go to the name it was given, DBUtils.CreateSessionTemplateTable). createSql runs first.
        public static void BulkInserts(Context ctx, string insertSql, string createSql, DataTable table)
        {
            if (!string.IsNullOrWhiteSpace(createSql))
            {
                Execute(ctx, createSql);
            }
            if (string.IsNullOrWhiteSpace(insertSql) || !string.IsNullOrWhiteSpace(table.TableName))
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

        // The platform's type name of a reader column's ProviderType (a System.Data.DbType code), the same for every database.
        public static string GetColumnType(int providerType, DatabaseType databaseType)
        {
            string name;
            return TypeNames.TryGetValue((DbType)providerType, out name) ? name : "NVARCHAR";
        }

        private static readonly Dictionary<DbType, string> TypeNames = new Dictionary<DbType, string>
        {
            { DbType.AnsiString, "VARCHAR" }, { DbType.AnsiStringFixedLength, "CHAR" }, { DbType.String, "NCLOB" }, { DbType.Int16, "SMALLINT" }, { DbType.Int32, "INT" },
            { DbType.Int64, "BIGINT" }, { DbType.Decimal, "DECIMAL" }, { DbType.Double, "FLOAT" }, { DbType.DateTime, "DATETIME" }, { DbType.Binary, "BLOB" },
            { DbType.Xml, "XMLTYPE" }, { DbType.Boolean, "BIT" }
        };

        private static readonly Dictionary<string, DbType> PostgresTypes = new Dictionary<string, DbType>
        {
            { "character varying", DbType.AnsiString }, { "character", DbType.AnsiStringFixedLength }, { "text", DbType.String }, { "smallint", DbType.Int16 },
            { "integer", DbType.Int32 }, { "bigint", DbType.Int64 }, { "numeric", DbType.Decimal }, { "double precision", DbType.Double }, { "real", DbType.Double },
            { "timestamp", DbType.DateTime }, { "timestamptz", DbType.DateTime }, { "date", DbType.DateTime }, { "bytea", DbType.Binary },
            { "xml", DbType.Xml }, { "boolean", DbType.Boolean }
        };

        // The schema table of the platform's reader: ColumnName, ColumnSize, NumericScale, DataTypeName and an integer ProviderType in the platform's type names,
        // AllowDBNull and IsKey as booleans, and DefaultValue, read from PostgreSQL's description of the statement.
        private static DataTable GetSchemaTable(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("NumericScale", typeof(int));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("DataTypeName", typeof(string));
            schema.Columns.Add("ProviderType", typeof(int));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("IsKey", typeof(bool));
            schema.Columns.Add("DefaultValue", typeof(string));
            return Run(ctx, command =>
            {
                using (NpgsqlDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                {
                    foreach (NpgsqlDbColumn column in reader.GetColumnSchema())
                    {
                        DbType type;
                        if (!PostgresTypes.TryGetValue(column.DataTypeName ?? string.Empty, out type))
                        {
                            type = DbType.AnsiString;
                        }
                        int size = column.ColumnSize > 0 ? column.ColumnSize.Value : type == DbType.Decimal ? column.NumericPrecision ?? 0 : 0;
                        schema.Rows.Add(SourceName(command.CommandText, column.ColumnName), column.ColumnOrdinal ?? 0, size, column.NumericScale ?? 0, column.DataType, TypeNames[type], (int)type,
                            column.AllowDBNull != false, column.IsKey == true, Regex.Replace(column.DefaultValue ?? string.Empty, @"::[\w ]+$", string.Empty));
                    }
                }
                return schema;
            }, strSQL, paramList, cmdType, 0, false);
        }

        // The reader DBUtils hands out: the rows read at once, and the platform's schema table.
        private sealed class SchemaReader : System.Data.Common.DbDataReader
        {
            private readonly DataTableReader rows;
            private readonly Func<DataTable> schema;

            public SchemaReader(DataTableReader rows, Func<DataTable> schema)
            {
                this.rows = rows;
                this.schema = schema;
            }

            public override DataTable GetSchemaTable() { return this.schema(); }
            public override int Depth { get { return this.rows.Depth; } }
            public override int FieldCount { get { return this.rows.FieldCount; } }
            public override bool HasRows { get { return this.rows.HasRows; } }
            public override bool IsClosed { get { return this.rows.IsClosed; } }
            public override int RecordsAffected { get { return this.rows.RecordsAffected; } }
            public override object this[int ordinal] { get { return this.rows[ordinal]; } }
            public override object this[string name] { get { return this.rows[name]; } }
            public override void Close() { this.rows.Close(); }
            public override bool GetBoolean(int ordinal) { return this.rows.GetBoolean(ordinal); }
            public override byte GetByte(int ordinal) { return this.rows.GetByte(ordinal); }
            public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return this.rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
            public override char GetChar(int ordinal) { return this.rows.GetChar(ordinal); }
            public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return this.rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
            public override string GetDataTypeName(int ordinal) { return this.rows.GetDataTypeName(ordinal); }
            public override DateTime GetDateTime(int ordinal) { return this.rows.GetDateTime(ordinal); }
            public override decimal GetDecimal(int ordinal) { return this.rows.GetDecimal(ordinal); }
            public override double GetDouble(int ordinal) { return this.rows.GetDouble(ordinal); }
            public override IEnumerator GetEnumerator() { return this.rows.GetEnumerator(); }
            public override Type GetFieldType(int ordinal) { return this.rows.GetFieldType(ordinal); }
            public override float GetFloat(int ordinal) { return this.rows.GetFloat(ordinal); }
            public override Guid GetGuid(int ordinal) { return this.rows.GetGuid(ordinal); }
            public override short GetInt16(int ordinal) { return this.rows.GetInt16(ordinal); }
            // count(*) is a bigint here where SQL Server's is an int: a bigint that fits is read as the platform's reader gives it there.
            public override int GetInt32(int ordinal) { object value = this.rows.GetValue(ordinal); return value is long ? checked((int)(long)value) : this.rows.GetInt32(ordinal); }
            public override long GetInt64(int ordinal) { return this.rows.GetInt64(ordinal); }
            public override string GetName(int ordinal) { return this.rows.GetName(ordinal); }
            public override int GetOrdinal(string name) { return this.rows.GetOrdinal(name); }
            public override string GetString(int ordinal) { return this.rows.GetString(ordinal); }
            public override object GetValue(int ordinal) { return this.rows.GetValue(ordinal); }
            public override int GetValues(object[] values) { return this.rows.GetValues(values); }
            public override bool IsDBNull(int ordinal) { return this.rows.IsDBNull(ordinal); }
            public override bool NextResult() { return this.rows.NextResult(); }
            public override bool Read() { return this.rows.Read(); }
        }

        private static T Run<T>(Context ctx, Func<NpgsqlCommand, T> action, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType, int commandTimeout, bool newConnection)
        {
            NpgsqlTransaction transaction = newConnection ? null : KDTransactionScope.CurrentTransaction;
            NpgsqlConnection connection = transaction != null ? transaction.Connection : OpenConnection();
            try
            {
                strSQL = AnonymousBlockRegex.Replace(strSQL, "DO $$$$ $1 $$$$");
                List<BatchNode> batch = cmdType == CommandType.Text ? ParseBatch(strSQL) : null;
                if (batch == null)
                {
                    return Run(ctx, action, connection, transaction, Rewrite(strSQL), paramList, cmdType, commandTimeout);
                }
                // An IF batch: each condition is asked of the database when it is reached, and the statements of the branches taken run in order.
                List<string> chosen = new List<string>();
                Walk(batch, chosen, condition =>
                {
                    if (chosen.Count > 0)
                    {
                        Run(ctx, cmd => cmd.ExecuteNonQuery(), connection, transaction, string.Join(";\n", chosen), paramList, cmdType, commandTimeout);
                        chosen.Clear();
                    }
                    return Convert.ToInt32(Run(ctx, cmd => cmd.ExecuteScalar(), connection, transaction, "SELECT CASE WHEN " + Rewrite(condition) + " THEN 1 ELSE 0 END", paramList, cmdType, commandTimeout)) == 1;
                });
                return Run(ctx, action, connection, transaction, chosen.Count == 0 ? "DO $$ BEGIN END $$" : string.Join(";\n", chosen), paramList, cmdType, commandTimeout);
            }
            finally
            {
                if (transaction == null)
                {
                    connection.Dispose();
                }
            }
        }

        private static T Run<T>(Context ctx, Func<NpgsqlCommand, T> action, NpgsqlConnection connection, NpgsqlTransaction transaction, string sql, IEnumerable<SqlParam> paramList, CommandType cmdType, int commandTimeout)
        {
            using (NpgsqlCommand command = CreateCommand(ctx, connection, transaction, sql, paramList, cmdType))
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

        private class BatchNode
        {
            public string Sql;
            public string Condition;
            public List<BatchNode> Then = new List<BatchNode>();
            public List<BatchNode> Else = new List<BatchNode>();
        }

        private static void Walk(List<BatchNode> nodes, List<string> chosen, Func<string, bool> test)
        {
            foreach (BatchNode node in nodes)
            {
                if (node.Condition == null)
                {
                    chosen.Add(Rewrite(node.Sql));
                }
                else
                {
                    Walk(test(node.Condition) ? node.Then : node.Else, chosen, test);
                }
            }
        }

        // The statements of a T-SQL batch holding IF [NOT] EXISTS (...) [BEGIN ... END] [ELSE ...], or null when it holds no IF.
        private static List<BatchNode> ParseBatch(string sql)
        {
            int pos = 0;
            List<BatchNode> nodes = ParseBlock(sql, ref pos, false);
            return nodes.Any(n => n.Condition != null) ? nodes : null;
        }

        private static List<BatchNode> ParseBlock(string sql, ref int pos, bool untilEnd)
        {
            List<BatchNode> nodes = new List<BatchNode>();
            while ((pos = SkipSeparators(sql, pos, true)) < sql.Length)
            {
                if (untilEnd && IsWord(sql, pos, "END"))
                {
                    pos += 3;
                    break;
                }
                nodes.Add(ParseStatement(sql, ref pos));
            }
            return nodes;
        }

        private static BatchNode ParseStatement(string sql, ref int pos)
        {
            BatchNode node = new BatchNode();
            int start = pos;
            if (IsWord(sql, pos, "IF"))
            {
                // The condition runs to the first word outside brackets that begins the branch.
                pos = ScanTopLevel(sql, pos + 2, (i, word) => word != ";" && (ConditionEndRegex.IsMatch(word) || StatementStartRegex.IsMatch(word)));
                node.Condition = sql.Substring(start + 2, pos - start - 2);
                node.Then = ParseBranch(sql, ref pos);
                int next = SkipSeparators(sql, pos, true);
                if (IsWord(sql, next, "ELSE"))
                {
                    pos = next + 4;
                    node.Else = ParseBranch(sql, ref pos);
                }
                return node;
            }
            // A plain statement ends at ';', at ELSE or END outside CASE, at a batch IF, or where a line begins another statement.
            int cases = 0;
            pos = ScanTopLevel(sql, pos, (i, word) =>
            {
                if (i == start)
                {
                    return false;
                }
                if (word == ";")
                {
                    return true;
                }
                if (string.Equals(word, "CASE", StringComparison.OrdinalIgnoreCase))
                {
                    cases++;
                }
                else if (string.Equals(word, "END", StringComparison.OrdinalIgnoreCase))
                {
                    return cases-- == 0;
                }
                else if (string.Equals(word, "ELSE", StringComparison.OrdinalIgnoreCase))
                {
                    return cases == 0;
                }
                bool isIf = string.Equals(word, "IF", StringComparison.OrdinalIgnoreCase);
                if (!isIf && !StatementStartRegex.IsMatch(word))
                {
                    return false;
                }
                int end = i;
                while (end > 0 && (sql[end - 1] == ' ' || sql[end - 1] == '\t'))
                {
                    end--;
                }
                string before = sql.Substring(Math.Max(0, end - 40), Math.Min(end, 40));
                // A new IF follows the end of a line or of a value; IF in DROP TABLE IF EXISTS and the like belongs to the statement.
                return isIf ? Regex.IsMatch(before, @"[\n)'\d]$") && !IfOfDdlRegex.IsMatch(before) : before.EndsWith("\n", StringComparison.Ordinal);
            });
            node.Sql = sql.Substring(start, pos - start);
            return node;
        }

        private static List<BatchNode> ParseBranch(string sql, ref int pos)
        {
            pos = SkipSeparators(sql, pos, false);
            if (IsWord(sql, pos, "BEGIN"))
            {
                pos += 5;
                return ParseBlock(sql, ref pos, true);
            }
            return new List<BatchNode> { ParseStatement(sql, ref pos) };
        }

        private static int SkipSeparators(string sql, int pos, bool semicolons)
        {
            while (pos < sql.Length && (char.IsWhiteSpace(sql[pos]) || (semicolons && sql[pos] == ';')))
            {
                pos++;
            }
            return pos;
        }

        private static bool IsWord(string sql, int pos, string word)
        {
            return string.Compare(sql, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (pos + word.Length == sql.Length || !IsWordChar(sql[pos + word.Length]));
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        // Hands each ';' and each word outside brackets, strings and comments from start on to visit, and gives the position where visit answers true, or the end.
        private static int ScanTopLevel(string sql, int start, Func<int, string, bool> visit)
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
                        break;
                    }
                }
                else if (c == '$' && i + 1 < sql.Length && sql[i + 1] == '$')
                {
                    i = sql.IndexOf("$$", i + 2, StringComparison.Ordinal) + 1;
                    if (i <= 0)
                    {
                        break;
                    }
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    i = sql.IndexOf('\n', i);
                    if (i < 0)
                    {
                        break;
                    }
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    i = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (i < 0)
                    {
                        break;
                    }
                    i++;
                }
                else if (c == '(' || c == '[')
                {
                    depth++;
                }
                else if (c == ')' || c == ']')
                {
                    depth--;
                }
                else if (depth == 0 && c == ';')
                {
                    if (visit(i, ";"))
                    {
                        return i;
                    }
                }
                else if (depth == 0 && (char.IsLetter(c) || c == '_') && (i == 0 || !IsWordChar(sql[i - 1])))
                {
                    int end = i;
                    while (end < sql.Length && IsWordChar(sql[end]))
                    {
                        end++;
                    }
                    if (visit(i, sql.Substring(i, end - i)))
                    {
                        return i;
                    }
                    i = end - 1;
                }
            }
            return sql.Length;
        }

        private static DataTable Load(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            return LoadAll(ctx, strSQL, paramList, cmdType).FirstOrDefault() ?? new DataTable();
        }

        private static List<DataTable> LoadAll(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            return Run(ctx, command =>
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

        private static NpgsqlCommand CreateCommand(Context ctx, NpgsqlConnection connection, NpgsqlTransaction transaction, string strSQL, IEnumerable<SqlParam> paramList, CommandType cmdType)
        {
            NpgsqlCommand command = new NpgsqlCommand(strSQL, connection, transaction);
            command.CommandType = cmdType;
            if (paramList != null)
            {
                foreach (SqlParam param in paramList.Where(p => p != null))
                {
                    command.Parameters.Add(ToParameter(param, ctx));
                }
            }
            return command;
        }

        // The SQL Server forms that no database function can carry: SELECT TOP n, TABLE(fn_StrSplit(...)), DELETE without FROM, INSERT without INTO, DATEDIFF's bare date part, CONVERT(type, v),
        // the target alias in a MERGE's SET, the table in an UPDATE's SET, WITH(NOLOCK), EXISTS over the parenthesised cardinality form, {ts'...'}, [bracketed] names, a WITH that refers to itself and INFORMATION_SCHEMA.TABLES;
        // and the Oracle forms of the code's branches for other databases: anonymous blocks, table statistics, MINUS, SYSDATE, DROP TABLE ... PURGE, ROWNUM, FROM (subquery) without alias, SUBSTR from 0,
        // <sequence>.NEXTVAL FROM DUAL and CONNECT BY.
        internal static string Rewrite(string sql)
        {
            sql = AnonymousBlockRegex.Replace(sql, "DO $$$$ $1 $$$$");
            sql = GatherStatsRegex.Replace(sql, "ANALYZE $1");
            sql = PurgeRegex.Replace(sql, "$1");
            sql = ExecuteImmediateRegex.Replace(sql, "EXECUTE");
            for (Match convert = ConvertRegex.Match(sql); convert.Success; convert = ConvertRegex.Match(sql, convert.Index + 1))
            {
                int open = convert.Index + convert.Length;
                int close = FindEnd(sql, open);
                sql = sql.Substring(0, convert.Index) + "CAST(" + SplitTopLevel(sql.Substring(open, close - open)).First() + " AS " + convert.Groups[1].Value + sql.Substring(close);
            }
            sql = OutsideStrings(sql, text =>
            {
                // A bracketed [RowNum] is a name of SQL Server's, not Oracle's ROWNUM: it keeps quotes.
                text = BracketRegex.Replace(text, m => Regex.IsMatch(m.Groups[1].Value, @"^\w+$") && !m.Groups[1].Value.Equals("ROWNUM", StringComparison.OrdinalIgnoreCase) ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
                text = NoLockRegex.Replace(text, string.Empty);
                text = NextvalRegex.Replace(text, "nextval('$1')");
                text = MinusRegex.Replace(text, "EXCEPT");
                text = InformationTablesRegex.Replace(text, "KSQL_INFORMATION_TABLES");
                text = SysdateRegex.Replace(text, "LOCALTIMESTAMP");
                text = PlsIntegerRegex.Replace(text, "INTEGER");
                text = TypeNameRegex.Replace(text, m => SqlServerTypes[Regex.Replace(m.Groups[1].Value.ToUpperInvariant(), @"\s", string.Empty)]);
                text = IdentityRegex.Replace(text, "GENERATED BY DEFAULT AS IDENTITY (START WITH $1 INCREMENT BY $2)");
                text = DropIndexRegex.Replace(text, "DROP INDEX $1");
                return text;
            });
            sql = ExecRegex.Replace(sql, "CALL $1($2)");
            // ALTER TABLE t ADD (a type, b type): one ADD a column.
            sql = AlterAddRegex.Replace(sql, m => m.Groups[1].Value + " ADD " + string.Join(", ADD ", SplitTopLevel(m.Groups[2].Value)));
            sql = DeleteJoinRegex.Replace(sql, "DELETE FROM $1 $2 USING $3 $4 WHERE ($5) AND ");
            sql = UpdateJoinRegex.Replace(sql, m => "UPDATE " + m.Groups[1].Value + " " + m.Groups[3].Value + " SET " + Regex.Replace(m.Groups[2].Value, @"(?<=(^|,)\s*)" + m.Groups[3].Value + @"\.", string.Empty, RegexOptions.IgnoreCase)
                + " FROM " + m.Groups[4].Value + " " + m.Groups[5].Value + " WHERE (" + m.Groups[6].Value + ")" + (m.Groups[7].Success ? " AND (" + m.Groups[7].Value + ")" : string.Empty));
            Match match;
            for (match = UpdateQualifiedSetRegex.Match(sql); match.Success; match = UpdateQualifiedSetRegex.Match(sql, match.Index + 1))
            {
                int start = match.Index + match.Length;
                int end = ScanTopLevel(sql, start, (i, word) => word == ";" || Regex.IsMatch(word, "^(FROM|WHERE)$", RegexOptions.IgnoreCase));
                string names = Regex.Escape(match.Groups[1].Value) + (match.Groups[2].Success ? "|" + match.Groups[2].Value : string.Empty);
                sql = sql.Substring(0, start) + string.Join(", ", SplitTopLevel(sql.Substring(start, end - start)).Select(c => Regex.Replace(c, "^(?:" + names + @")\.", string.Empty, RegexOptions.IgnoreCase)))
                    + " " + sql.Substring(end);
            }
            sql = DeleteRegex.Replace(sql, "DELETE FROM ");
            sql = InsertRegex.Replace(sql, "INSERT INTO ");
            sql = SelectAliasRegex.Replace(sql, "$1 $3 AS $2 ");
            sql = TimestampRegex.Replace(sql, "TIMESTAMP '$1'");
            sql = DateDiffRegex.Replace(sql, "datediff('$1',");
            sql = ExistsCardinalityRegex.Replace(sql, "EXISTS ($1");
            while ((match = TopRegex.Match(sql)).Success)
            {
                string limit = " LIMIT " + match.Groups["n"].Value;
                int end = FindEnd(sql, match.Index + match.Length);
                // A SELECT TOP n that is one arm of a UNION keeps its LIMIT in brackets of its own.
                int union = ScanTopLevel(sql, match.Index + match.Length, (i, word) => Regex.IsMatch(word, "^(UNION|EXCEPT|INTERSECT)$", RegexOptions.IgnoreCase));
                bool arm = union < end || Regex.IsMatch(sql.Substring(0, match.Index), @"\b(UNION(\s+ALL)?|EXCEPT|INTERSECT)\s*$", RegexOptions.IgnoreCase);
                end = Math.Min(end, union);
                sql = sql.Substring(0, end) + limit + (arm ? ") " : string.Empty) + sql.Substring(end);
                sql = sql.Substring(0, match.Index) + (arm ? "(" : string.Empty) + "SELECT" + match.Groups[1].Value + " " + sql.Substring(match.Index + match.Length);
            }
            while ((match = TableFunctionRegex.Match(sql)).Success)
            {
                int open = sql.IndexOf('(', match.Index);
                int close = FindEnd(sql, open + 1);
                sql = sql.Substring(0, match.Index) + sql.Substring(match.Index + match.Length, close - match.Index - match.Length) + sql.Substring(close + 1);
            }
            string source = sql;
            sql = WithRegex.Replace(source, m => Regex.IsMatch(source.Substring(m.Index + m.Length, FindEnd(source, m.Index + m.Length) - m.Index - m.Length), @"\b" + m.Groups[1].Value + @"\b", RegexOptions.IgnoreCase)
                ? m.Value.Insert(4, " RECURSIVE") : m.Value);
            // ROWNUM compared with a number keeps that many rows of its query level; elsewhere it numbers the rows.
            while ((match = RowNumRegex.Match(sql)).Success)
            {
                int count = int.Parse(match.Groups["n"].Value, CultureInfo.InvariantCulture) - (match.Groups["op"].Value == "<" ? 1 : 0);
                string rest = match.Groups["and"].Success ? match.Groups["where"].Value + " " : string.Empty;
                sql = sql.Substring(0, match.Index) + " " + rest + sql.Substring(match.Index + match.Length);
                int end = FindEnd(sql, match.Index + 1);
                sql = sql.Substring(0, end) + " LIMIT " + count + " " + sql.Substring(end);
            }
            sql = OutsideStrings(sql, text => Regex.Replace(text, @"(?<!"")\bROWNUM\b(?!"")", "row_number() OVER ()", RegexOptions.IgnoreCase));
            // Oracle's FROM (subquery) without an alias gets one.
            for (match = FromSubqueryRegex.Match(sql); match.Success; match = FromSubqueryRegex.Match(sql, match.Index + match.Length))
            {
                int close = FindEnd(sql, match.Index + match.Length);
                if (close < sql.Length && sql[close] == ')' && Regex.IsMatch(sql.Substring(close + 1), @"^\s*($|[);]|(WHERE|ORDER|GROUP|UNION|LIMIT|EXCEPT)\b)", RegexOptions.IgnoreCase))
                {
                    sql = sql.Insert(close + 1, " kd_sub");
                }
            }
            // Oracle's SUBSTR(s, 0, n) starts at the first character, as SUBSTR(s, 1, n) does.
            for (match = SubstrRegex.Match(sql); match.Success; match = SubstrRegex.Match(sql, match.Index + match.Length))
            {
                int open = match.Index + match.Length;
                List<string> args = SplitTopLevel(sql.Substring(open, FindEnd(sql, open) - open)).ToList();
                if (args.Count == 3 && args[1] == "0")
                {
                    sql = sql.Substring(0, open) + args[0] + ", 1, " + args[2] + sql.Substring(FindEnd(sql, open));
                }
            }
            if ((match = MergeAliasRegex.Match(sql)).Success)
            {
                string alias = Regex.Escape(match.Groups[1].Value);
                sql = Regex.Replace(sql, @"\bUPDATE\s+SET\b.*?(?=\bWHEN\b|$)", m => Regex.Replace(m.Value, @"(?<=(\bSET|,)\s*)" + alias + @"\.(?=\w+\s*=)", string.Empty, RegexOptions.IgnoreCase),
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            string tree;
            while ((match = ConnectByRegex.Match(sql)).Success && (tree = ConnectBy(sql, match)) != null)
            {
                sql = tree;
            }
            return sql;
        }

        // SELECT cols FROM tables [WHERE w] START WITH s CONNECT BY PRIOR c (either order; the level ends at its own UNION or ORDER BY) becomes a recursive WITH of the rows
        // of the tables, joined as written, under the start rows: each table's row is kept whole, PRIOR x of c reads the parent's, and cols and w read them by their aliases
        // after the walk, level counting from 1.
        private static string ConnectBy(string sql, Match match)
        {
            int end = Math.Min(FindEnd(sql, match.Index), ScanTopLevel(sql, match.Index, (i, word) => Regex.IsMatch(word, "^(UNION|EXCEPT|INTERSECT|ORDER)$", RegexOptions.IgnoreCase)));
            int start = match.Index;
            for (int depth = 0; start > 0 && !(sql[start - 1] == '(' && depth == 0); start--)
            {
                depth += sql[start - 1] == ')' ? 1 : sql[start - 1] == '(' ? -1 : 0;
            }
            string level = sql.Substring(start, end - start);
            Match query = Regex.Match(level, @"^\s*(?<pre>/\*dialect\*/)?\s*SELECT\s+(?<cols>.+?)\s+FROM\s+(?<from>.+?)\s+(WHERE\s+(?<where>.+?)\s+)?"
                + @"(START\s+WITH\s+(?<start>.+?)\s+)?CONNECT\s+BY\s+(NOCYCLE\s+)?(?<by>PRIOR\b.+?)(\s+START\s+WITH\s+(?<start>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
            {
                return null;
            }
            string from = query.Groups["from"].Value;
            List<string> aliases = Regex.Matches(from, @"(?:^|\bJOIN\s+)([\w.]+)(?:\s+(?:AS\s+)?(?!(?:ON|INNER|LEFT|RIGHT|FULL|CROSS|JOIN)\b)(\w+))?", RegexOptions.IgnoreCase).Cast<Match>()
                .Select(m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value).ToList();
            string by = Regex.Replace(query.Groups["by"].Value, @"\bPRIOR\s+(?:(\w+)\.)?(\w+)",
                m => "(kd_tree.kd_" + Math.Max(0, aliases.FindIndex(a => a.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))) + ")." + m.Groups[2].Value, RegexOptions.IgnoreCase);
            string tree = string.Format("WITH RECURSIVE kd_tree AS (SELECT {0}, 1 AS level FROM {1}{2} UNION ALL SELECT {3}, kd_tree.level + 1 FROM {1} JOIN kd_tree ON {4}) SELECT {5} FROM kd_tree{6}{7} ",
                string.Join(", ", aliases.Select((a, i) => a + " AS kd_" + i)), from, query.Groups["start"].Success ? " WHERE " + query.Groups["start"].Value : string.Empty,
                string.Join(", ", aliases), by, query.Groups["cols"].Value, string.Concat(aliases.Select((a, i) => ", LATERAL (SELECT (kd_tree.kd_" + i + ").*) " + a)),
                query.Groups["where"].Success ? " WHERE " + query.Groups["where"].Value : string.Empty);
            return sql.Substring(0, start) + query.Groups["pre"].Value + tree + sql.Substring(end);
        }

        // The parts of a list between the commas outside brackets.
        private static IEnumerable<string> SplitTopLevel(string list)
        {
            int start = 0;
            int depth = 0;
            for (int i = 0; i < list.Length; i++)
            {
                depth += list[i] == '(' ? 1 : list[i] == ')' ? -1 : 0;
                if (list[i] == ',' && depth == 0)
                {
                    yield return list.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }
            yield return list.Substring(start).Trim();
        }

        // Applies the rewrite to the text outside the string literals.
        private static string OutsideStrings(string sql, Func<string, string> rewrite)
        {
            StringBuilder result = new StringBuilder();
            int pos = 0;
            while (pos < sql.Length)
            {
                int quote = sql.IndexOf('\'', pos);
                int close = quote < 0 ? -1 : sql.IndexOf('\'', quote + 1);
                if (close < 0)
                {
                    result.Append(rewrite(sql.Substring(pos)));
                    break;
                }
                result.Append(rewrite(sql.Substring(pos, quote - pos))).Append(sql, quote, close - quote + 1);
                pos = close + 1;
            }
            return result.ToString();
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

        private static NpgsqlParameter ToParameter(SqlParam param, Context ctx)
        {
            NpgsqlParameter parameter = new NpgsqlParameter();
            parameter.ParameterName = param.Name;
            parameter.Direction = param.Direction;
            object value = param.Value;
            // A text in several languages goes as its text in the user's locale.
            if (value is LocaleValue)
            {
                value = ((LocaleValue)value).ToString(ctx == null ? null : ctx.UserLocale);
            }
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
                case KDDbType.DataTable:
                case KDDbType.Udt:
                case KDDbType.Structured:
                    // A table of values: numbers go as a bigint array, anything else as a text array.
                    if (Items(value).Any() && Items(value).All(v => v is int || v is long || v is short || v is decimal))
                    {
                        goto case KDDbType.BigIntArray;
                    }
                    goto case KDDbType.StringArray;
                case KDDbType.udt_varchartable:
                case KDDbType.udt_nvarchartable:
                case KDDbType.Udt_VarcharList:
                case KDDbType.StringArray:
                case KDDbType.AnsiStringArray:
                case KDDbType.AnsiStringArray10000:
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
                    // A list of values given under a text type is a table of them, as unnest(@p) and the cardinality forms read it.
                    if (value is IEnumerable && !(value is string) && !(value is byte[]))
                    {
                        goto case KDDbType.DataTable;
                    }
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
            if (value is DataTable)
            {
                return ((DataTable)value).Rows.Cast<DataRow>().Select(r => r[0]);
            }
            IEnumerable items = value as IEnumerable;
            return items == null ? new[] { value } : items.Cast<object>();
        }
    }
}
