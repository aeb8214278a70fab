/*
 * Implements IDBService as a thin layer over DBUtils, SequenceReader, TemporaryTableUtil and
 * related helpers, and most methods pass the caller's Context and arguments through unchanged. The
 * methods with their own logic build dialect-specific SQL by branching on ctx.DatabaseType. SQL
 * Server gets one query, and Oracle, PostgreSql and GBase share another. Any other database type
 * gets an empty result. GetTableSchema and GetTableColumnSchema read system catalog rows and fold
 * them into per-table objects keyed case-insensitively, while GetIsKDEntity walks a form's
 * inheritance path and searches each form's stored kernel XML. The class keeps no fields, so every
 * call builds the helper objects it needs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Transactions;
using Kingdee.BOS.App.Core.DataBase;
using Kingdee.BOS.App.Core.DataBase.IndexRebuild;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DbSchema;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
	public class DBService : IDBService
	{
		/// <summary>
		/// 直接执行SQL语句功能，以事务方式批量执行
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="sqlArray">Sql字符串集合</param>
		/// <returns>影响的行数</returns>
		public int ExecuteBatch(Context ctx, List<string> sqlArray)
		{
			// Passes a fixed 1 as the third argument to DBUtils.ExecuteBatch and returns whatever
			// count DBUtils reports for the whole list.
			return DBUtils.ExecuteBatch(ctx, sqlArray, 1);
		}

		public int ExecuteBatchWithTime(Context ctx, List<string> sqlArray, int commandTimeout)
		{
			// Same as ExecuteBatch, with the same fixed 1, but the command timeout is handed on to
			// DBUtils as well.
			return DBUtils.ExecuteBatchWithTime(ctx, sqlArray, 1, commandTimeout);
		}

		public int ExecuteWithTime(Context ctx, string strSQL, IEnumerable<SqlParam> paramList, int commandTimeout)
		{
			return DBUtils.ExecuteWithTime(ctx, strSQL, paramList, commandTimeout);
		}

		public IDataReader ExecuteReader(Context ctx, string strSQL)
		{
			return DBUtils.ExecuteReader(ctx, strSQL);
		}

		public IDataReader ExecuteReader(Context ctx, string strSQL, List<SqlParam> list)
		{
			return DBUtils.ExecuteReader(ctx, strSQL, list);
		}

		public DataSet ExecuteDataSet(Context ctx, string strSQL)
		{
			return DBUtils.ExecuteDataSet(ctx, strSQL);
		}

		public DataSet ExecuteDataSet(Context ctx, string strSQL, List<SqlParam> paramList)
		{
			return DBUtils.ExecuteDataSet(ctx, strSQL, paramList);
		}

		public DataSet ExecuteDataSet(Context ctx, List<string> sqlArray, string[] tableNames)
		{
			return DBUtils.ExecuteDataSet(ctx, sqlArray, tableNames);
		}

		public int Execute(Context ctx, string strSQL)
		{
			return DBUtils.Execute(ctx, strSQL);
		}

		public int Execute(Context ctx, string strSQL, List<SqlParam> paramList)
		{
			return DBUtils.Execute(ctx, strSQL, paramList);
		}

		public DynamicObjectCollection ExecuteDynamicObject(Context ctx, string strSQL, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
		{
			// Every optional argument, including the params array, is forwarded as-is, so the
			// defaults chosen here are the ones DBUtils receives.
			return DBUtils.ExecuteDynamicObject(ctx, strSQL, dt, propertyTypeMaps, cmdType, paramList);
		}

		[Obsolete("该方法产生临时表，不利于性能，请在SQL中使用fn_split函数")]
		public DynamicObjectCollection ExecuteDynamicObjectInQuery(Context ctx, string strSQL, string strTempTableName, Array fIds, IDataEntityType dt = null, IDictionary<string, Type> propertyTypeMaps = null, CommandType cmdType = CommandType.Text, params SqlParam[] paramList)
		{
			DataTable dataTable = new DataTable();
			// The column is added by name only, so its DataType is string, and the ternary in the
			// create statement below therefore picks varchar(100) for FID.
			dataTable.Columns.Add("FID");
			// BeginLoadData and EndLoadData bracket the loop so that notifications, index upkeep
			// and constraint checks are suspended while the rows are loaded.
			dataTable.BeginLoadData();
			// Each id becomes one row, and values are stored as given. An empty fIds leaves the
			// DataTable with the column but no rows.
			foreach (object fId in fIds)
			{
				dataTable.LoadDataRow(new object[1] { fId }, fAcceptChanges: true);
			}
			dataTable.EndLoadData();
			// The DataTable is named after the temp table and passed with the create and insert
			// statements, so that all three refer to the same name.
			dataTable.TableName = strTempTableName;
			// TransactionScopeOption.Suppress runs the create and insert outside any transaction
			// the caller has open, and Complete is called before the scope is disposed.
			using (KDTransactionScope kDTransactionScope = new KDTransactionScope(TransactionScopeOption.Suppress))
			{
				DBUtils.BulkInserts(ctx, $"INSERT INTO {strTempTableName} values(@FID)", $"create table {strTempTableName} (FID {((dataTable.Columns[0].DataType == typeof(string)) ? "varchar(100)" : "int")})", dataTable);
				kDTransactionScope.Complete();
			}
			// The query runs after the suppressed scope has closed, so strSQL is expected to refer
			// to strTempTableName itself. The method does not drop the table afterwards.
			return DBUtils.ExecuteDynamicObject(ctx, strSQL, dt, propertyTypeMaps, cmdType, paramList);
		}

		public void BulkInserts(Context ctx, string InsertstrSql, string CreateSql, DataTable dt)
		{
			DBUtils.BulkInserts(ctx, InsertstrSql, CreateSql, dt);
		}

		public int[] GetSequenceInt32(Context ctx, string key, int count)
		{
			// Each call builds a new SequenceReader over ctx. ToArray then turns the requested
			// count of Int32 values into an array.
			SequenceReader sequenceReader = new SequenceReader(ctx);
			return sequenceReader.GetSequence<int>(key, count).ToArray();
		}

		public IEnumerable<long> GetSequenceInt64(Context ctx, string key, int count)
		{
			SequenceReader sequenceReader = new SequenceReader(ctx);
			// Unlike the Int32 variant, the result is returned as the enumerable SequenceReader
			// gives, without copying it into an array.
			return sequenceReader.GetSequence<long>(key, count);
		}

		public int[] GetBaseDataSequenceInt32(Context ctx, int count)
		{
			SequenceReader sequenceReader = new SequenceReader(ctx);
			// Both base-data methods use the fixed key T_BAS_ITEM, so they draw from the same
			// sequence key and differ only in element type.
			return sequenceReader.GetSequence<int>("T_BAS_ITEM", count).ToArray();
		}

		public IEnumerable<long> GetBaseDataSequenceInt64(Context ctx, int count)
		{
			SequenceReader sequenceReader = new SequenceReader(ctx);
			return sequenceReader.GetSequence<long>("T_BAS_ITEM", count);
		}

		public string[] GetSequenceString(int count)
		{
			// The reader is built with no context and an empty key, and its string results are
			// copied into an array.
			SequenceReader sequenceReader = new SequenceReader(null);
			return sequenceReader.GetSequence<string>("", count).ToArray();
		}

		public bool IsExistTable(Context ctx, string tableName)
		{
			return DBUtils.IsExistTable(ctx, tableName);
		}

		public bool IsExistView(Context ctx, string ViewName)
		{
			return DBUtils.IsExistView(ctx, ViewName);
		}

		public string CreateSessionTemplateTable(Context ctx, string tableName, string creatSql)
		{
			return DBUtils.CreateSessionTemplateTable(ctx, tableName, creatSql);
		}

		public void DropSessionTemplateTable(Context ctx, string tableName)
		{
			DBUtils.DropSessionTemplateTable(ctx, tableName);
		}

		public string CreateTemporaryTableName(Context ctx)
		{
			// The single-name overload and the two overloads below forward to TemporaryTableUtil.
			// DeleteTemporaryTableName hands the names back to the same utility.
			return TemporaryTableUtil.CreateTemporaryTableName(ctx);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		public string[] CreateTemporaryTableName(Context ctx, int count)
		{
			return TemporaryTableUtil.CreateTemporaryTableName(ctx, count);
		}

		public Dictionary<string, string> CreateTemporaryTableName(Context ctx, string[] prefixItems, bool prefixAsTableName = false)
		{
			return TemporaryTableUtil.CreateTemporaryTableName(ctx, prefixItems, prefixAsTableName);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		public bool DeleteTemporaryTableName(Context ctx, string[] tablenames)
		{
			return TemporaryTableUtil.DeleteTemporaryTableName(ctx, tablenames);
		}

		public void AutoSetPrimaryKey(Context ctx, DynamicObject[] obj, DynamicObjectType dynamicObjectType)
		{
			SequenceReader sequenceReader = new SequenceReader(ctx);
			// The SequenceReader assigns primary keys to the given objects according to
			// dynamicObjectType, using the sequence access bound to ctx.
			sequenceReader.AutoSetPrimaryKey(obj, dynamicObjectType);
		}

		public void VerifyAndCreateSequence(Context ctx, string tableName, bool bIsInt32)
		{
			SequenceReader sequenceReader = new SequenceReader(ctx);
			// bIsInt32 is passed straight through and selects the Int32 or Int64 form of the
			// sequence checked or created for tableName.
			sequenceReader.VerifyAndCreateSequence(tableName, bIsInt32);
		}

		public void LoadReferenceObject(Context ctx, DynamicObject[] dataEntities, DynamicObjectType dt, bool bLoadOnlyDbProperty = false)
		{
			OLEDbDriver driver = new OLEDbDriver(ctx);
			// A new OLEDbDriver and manager are built on every call. bLoadOnlyDbProperty is handed
			// to the manager unchanged, and here it defaults to false.
			CachedLoadReferenceObjectManager cachedLoadReferenceObjectManager = new CachedLoadReferenceObjectManager(ctx, dt, driver, bLoadOnlyDbProperty);
			cachedLoadReferenceObjectManager.Load(dataEntities);
		}

		public void LoadReferenceObjectNoCache(Context ctx, DynamicObject[] dataEntities, DynamicObjectType dt, bool bLoadOnlyDbProperty)
		{
			OLEDbDriver driver = new OLEDbDriver(ctx);
			CachedLoadReferenceObjectManager cachedLoadReferenceObjectManager = new CachedLoadReferenceObjectManager(ctx, dt, driver, bLoadOnlyDbProperty);
			// IsUseLocalCache must be set before Load is called. Turning it off is the only
			// difference from LoadReferenceObject, apart from bLoadOnlyDbProperty being required
			// here.
			cachedLoadReferenceObjectManager.IsUseLocalCache = false;
			cachedLoadReferenceObjectManager.Load(dataEntities);
		}

		public bool IsExistTableField(Context ctx, string tableName, string fieldName)
		{
			return DBUtils.IsExistTableField(ctx, tableName, fieldName);
		}

		/// <summary>
		/// 获取表的主键
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>没有查到返回string.Empty</returns>
		public string GetPrimaryKey(Context ctx, string tableName)
		{
			string sql = string.Empty;
			// Only SQL Server and the Oracle-style types have a query. Any other type leaves sql
			// empty, and the method returns string.Empty without touching the database.
			switch (ctx.DatabaseType)
			{
			case DatabaseType.MsSql:
				sql = "/*dialect*/SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME=@TABLE_NAME";
				break;
			case DatabaseType.Oracle:
			case DatabaseType.GBase:
			case DatabaseType.PostgreSql:
				sql = "/*dialect*/select col.COLUMN_NAME from user_cons_columns col, user_constraints cons where col.constraint_name = cons.constraint_name and cons.constraint_type = 'P' and cons.table_name = @TABLE_NAME";
				break;
			}
			if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(sql))
			{
				return string.Empty;
			}
			// The table name goes in as a parameter, not spliced into the text. Each dialect's
			// query compares it against its own catalog's TABLE_NAME.
			SqlParam param = new SqlParam("@TABLE_NAME", DbType.String, tableName);
			using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, param))
			{
				// Only the first row is read. For a key spanning several columns, one column name
				// comes back, and which one depends on the row order the database returns.
				if (dataReader.Read())
				{
					// The as-cast yields null when the value is not a string, for example DBNull.
					return dataReader[0] as string;
				}
			}
			return string.Empty;
		}

		public DbOptimization GetTableOptimizationSql(Context ctx, HashSet<string> tabNames, bool indexFlag = false, bool statsFlag = false, bool fragmentflag = false)
		{
			// Each flag fills exactly one property, and properties whose flag is false keep the
			// default from DbOptimization's constructor. With all three flags false, the utility
			// is built but none of its SQL getters run.
			DbOptimization dbOptimization = new DbOptimization();
			DbOptimizationUtil dbOptimizationUtil = new DbOptimizationUtil(ctx, tabNames);
			if (indexFlag)
			{
				dbOptimization.ReindexSql = dbOptimizationUtil.GetTableReindexSql();
			}
			if (statsFlag)
			{
				dbOptimization.StatisticsSql = dbOptimizationUtil.GetStatisticSql();
			}
			if (fragmentflag)
			{
				dbOptimization.FramentReorgnizeSql = dbOptimizationUtil.GetFragmentReorgnizeSql();
			}
			return dbOptimization;
		}

		public ISessionScope CreateNewSessionScope()
		{
			// Every call returns a new SessionScope, so no scope is shared between callers of this
			// service.
			return new SessionScope();
		}

		public void BulkCopy(Context ctx, string CreateSql, DataTable dt, bool UseTransaction = false)
		{
			// The overload without CreateSql below forwards the same way, and UseTransaction
			// defaults to false in both.
			DBUtils.BulkCopy(ctx, CreateSql, dt, UseTransaction);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		public void BulkCopy(Context ctx, DataTable dt, bool UseTransaction = false)
		{
			DBUtils.BulkCopy(ctx, dt, UseTransaction);
		}

		public T ExecuteScalar<T>(Context ctx, string strSql, T defaultValue, params SqlParam[] paramList)
		{
			return DBUtils.ExecuteScalar(ctx, strSql, defaultValue, paramList);
		}

		public void Reindex(Context ctx, List<string> tableNames)
		{
			// A new DBIndexRebuild is created per call and given the whole list of table names at
			// once.
			new DBIndexRebuild().Reindex(ctx, tableNames);
		}

		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		[SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "对性能没有影响")]
		public Dictionary<string, DbTableSchema> GetTableSchema(Context ctx, List<string> tables)
		{
			// Names are compared with OrdinalIgnoreCase, so catalog rows for "T_A" and "t_a" are
			// folded into the same schema entry.
			Dictionary<string, DbTableSchema> schemas = new Dictionary<string, DbTableSchema>(StringComparer.OrdinalIgnoreCase);
			// Each name has its single quotes doubled and is wrapped in quotes. For example, O'X
			// becomes 'O''X'. A null entry becomes '', and the HashSet drops exact duplicates.
			HashSet<string> quotedNames = new HashSet<string>(from e in tables
				select $"'{e?.Replace("'", "''")}'");
			// An empty table list returns an empty dictionary before any query is sent.
			if (quotedNames.Count == 0)
			{
				return schemas;
			}
			DataTable columnTable = null;
			DataTable indexTable = null;
			DataTable keyTable = null;
			DataTable triggerTable = null;
			DataTable constraintTable = null;
			// The list is joined and upper-cased after quoting. For example, t_a and O'X give
			// 'T_A','O''X', which is spliced into every IN clause below.
			string tableList = string.Join(",", quotedNames).ToUpperInvariant();
			string sql;
			DataSet dataSet;
			// The Oracle, PostgreSql and GBase branch runs four separate dictionary queries, one
			// each for columns, indexes, keys and triggers. It has no constraint query, so
			// constraintTable stays null on this path.
			if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.PostgreSql || ctx.DatabaseType == DatabaseType.GBase)
			{
				// NVL turns missing precision and scale into 0, so the Convert.ToInt32 calls in
				// the column loop see numbers for those two columns.
				sql = $"/*dialect*/SELECT TABLE_NAME AS table_name,\r\n       COLUMN_NAME AS column_name,\r\n       DATA_TYPE AS column_datatype,\r\n       DATA_LENGTH AS column_length,\r\n       NVL(DATA_PRECISION,0) AS column_precision,\r\n       NVL(DATA_SCALE,0) AS column_scale,\r\n       CASE WHEN NULLABLE = 'Y' THEN '1' ELSE '0' END AS column_nullable,\r\n       DATA_DEFAULT AS column_default_value\r\nFROM user_tab_columns \r\nWHERE table_name IN({tableList})";
				// This branch makes four round trips, one per ExecuteDataSet call, and each result
				// uses only its first table.
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				columnTable = dataSet.Tables[0];
				sql = $"/*dialect*/SELECT  i.TABLE_NAME AS table_name,\r\n        i.INDEX_NAME AS index_name , \r\n        CASE WHEN i.UNIQUENESS = 'UNIQUE' THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS index_type,   \r\n        c.COLUMN_NAME AS index_key   \r\nFROM user_indexes i\r\nINNER JOIN user_ind_columns c ON i.INDEX_NAME = c.INDEX_NAME\r\nWHERE i.table_name IN({tableList})";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				indexTable = dataSet.Tables[0];
				sql = $"/*dialect*/SELECT  c.table_name AS table_name,\r\n        c.constraint_name AS key_name ,\r\n        CASE WHEN c.constraint_type='P' THEN 'PK' ELSE 'FK' END AS key_type ,\r\n\t\tcl.column_name AS key_field\r\nFROM user_constraints c \r\nINNER JOIN user_cons_columns cl ON c.constraint_name=cl.constraint_name\r\nWHERE c.constraint_type IN ('P','R') \r\nAND c.table_name IN({tableList})";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				keyTable = dataSet.Tables[0];
				sql = $"/*dialect*/SELECT table_name AS table_name, trigger_name AS trigger_name\r\nFROM all_triggers \r\nWHERE table_name IN({tableList})";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				triggerTable = dataSet.Tables[0];
			}
			else
			{
				if (ctx.DatabaseType != DatabaseType.MsSql)
				{
					return schemas;
				}
				// One batch returns five result sets in order: columns, indexes, foreign and
				// primary keys combined by UNION ALL, triggers, and constraints tagged P, U, C, D
				// or R.
				sql = $"/*dialect*/SELECT  o.name AS table_name,\r\n        col.name AS column_name ,       \r\n        t.name AS column_datatype ,\r\n        col.length AS column_length ,\r\n\t\tISNULL(col.prec, 0) AS column_precision ,\r\n\t\tISNULL(col.scale, 0) AS column_scale ,        \r\n        CASE WHEN col.isnullable = 1 THEN '1' ELSE '0' END AS column_nullable ,\r\n        ISNULL(comm.text, '') AS column_default_value\r\nFROM    syscolumns col\r\n        INNER JOIN systypes t ON col.xtype = t.xusertype   \r\n        INNER JOIN sysobjects o ON col.id = o.id\r\n        LEFT JOIN syscomments comm ON col.cdefault = comm.id       \r\nWHERE   o.name IN ({tableList});\r\nSELECT  t.name AS table_name,\r\n        i.name AS index_name ,\t\t\r\n\t\ti.type_desc AS index_type,\t\t\r\n        c.name AS index_key\r\nFROM    sys.indexes i\r\n        INNER JOIN sys.index_columns ic ON i.object_id = ic.object_id AND i.index_id = ic.index_id\r\n        INNER JOIN sys.columns c ON i.object_id = c.object_id AND ic.column_id = c.column_id\r\n        INNER JOIN sys.tables t ON i.object_id = t.object_id AND t.type = 'U'\r\nWHERE   t.name IN ({tableList});\r\nSELECT  t.name AS table_name,\r\n        fk.name AS [key_name] ,\r\n        'FK' AS key_type ,\r\n\t\tc.name AS key_field\r\nFROM    sys.foreign_keys fk\r\n        INNER JOIN sys.foreign_key_columns fkc ON fk.object_id = fkc.constraint_object_id\r\n        INNER JOIN sys.columns c ON fk.parent_object_id = c.object_id AND fkc.parent_column_id = c.column_id\r\n        INNER JOIN sys.tables t ON fk.parent_object_id = t.object_id AND t.type = 'U'\r\nWHERE   t.name IN ({tableList})\r\nUNION ALL\r\nSELECT  t.name AS table_name,\r\n        i.name AS [key_name] ,\r\n        'PK' AS key_type ,\r\n        c.name AS key_field\r\nFROM    sys.indexes i\r\n        INNER JOIN sys.index_columns ic ON i.object_id = ic.object_id AND i.index_id = ic.index_id\r\n        INNER JOIN sys.columns c ON i.object_id = c.object_id AND ic.column_id = c.column_id\r\n        INNER JOIN sys.tables t ON i.object_id = t.object_id AND t.type = 'U'\r\nWHERE   i.is_primary_key = 1\r\n        AND t.name IN ({tableList});\r\nSELECT o.name AS table_name, tr.name AS trigger_name\r\nFROM sys.triggers tr\r\nINNER JOIN sysobjects o ON tr.parent_id = o.id\r\nWHERE tr.type = 'TR' \r\nAND o.name IN ({tableList});\r\nSELECT   TAB.NAME AS [table_name], 'P' AS [constraint_type], IDX.NAME AS [key_name],\r\n                 COL.NAME AS [key_field],'' AS [key_desc]\r\nFROM      SYS.INDEXES IDX JOIN\r\n                SYS.INDEX_COLUMNS IDXCOL ON (IDX.OBJECT_ID = IDXCOL.OBJECT_ID AND IDX.INDEX_ID = IDXCOL.INDEX_ID AND\r\n                IDX.IS_PRIMARY_KEY = 1) JOIN\r\n                SYS.TABLES TAB ON (IDX.OBJECT_ID = TAB.OBJECT_ID) JOIN\r\n                SYS.COLUMNS COL ON (IDX.OBJECT_ID = COL.OBJECT_ID AND IDXCOL.COLUMN_ID = COL.COLUMN_ID)\r\nWHERE TAB.NAME IN ({tableList})\r\nUNION ALL\r\nSELECT   TAB.NAME AS [table_name], 'U' AS [constraint_type], \r\n                IDX.NAME AS [key_name], COL.NAME AS [key_field],'' AS [key_desc]\r\nFROM      SYS.INDEXES IDX JOIN\r\n                SYS.INDEX_COLUMNS IDXCOL ON (IDX.OBJECT_ID = IDXCOL.OBJECT_ID AND IDX.INDEX_ID = IDXCOL.INDEX_ID AND\r\n                IDX.IS_UNIQUE_CONSTRAINT = 1) JOIN\r\n                SYS.TABLES TAB ON (IDX.OBJECT_ID = TAB.OBJECT_ID) JOIN\r\n                SYS.COLUMNS COL ON (IDX.OBJECT_ID = COL.OBJECT_ID AND IDXCOL.COLUMN_ID = COL.COLUMN_ID)\r\nWHERE TAB.NAME IN ({tableList})                \r\nUNION ALL\r\nSELECT   TAB.NAME AS [table_name], 'U' AS [constraint_type],\r\n                IDX.NAME AS [key_field],\r\n                COL.NAME AS [key_name],'' AS [key_desc]\r\nFROM      SYS.INDEXES IDX JOIN\r\n                SYS.INDEX_COLUMNS IDXCOL ON (IDX.OBJECT_ID = IDXCOL.OBJECT_ID AND IDX.INDEX_ID = IDXCOL.INDEX_ID AND\r\n                IDX.IS_UNIQUE_CONSTRAINT = 0 AND IS_PRIMARY_KEY = 0 AND IDX.IS_UNIQUE=1) JOIN\r\n                SYS.TABLES TAB ON (IDX.OBJECT_ID = TAB.OBJECT_ID) JOIN\r\n                SYS.COLUMNS COL ON (IDX.OBJECT_ID = COL.OBJECT_ID AND IDXCOL.COLUMN_ID = COL.COLUMN_ID)\r\nWHERE TAB.NAME IN ({tableList})              \r\nUNION ALL\r\nSELECT\r\n  TAB.NAME AS [table_name],'C' AS [constraint_type],\r\n  CHK.NAME AS [key_name],\r\n  COL.NAME AS [key_field],\r\n  CHK.DEFINITION AS [key_desc]\r\nFROM\r\n  SYS.CHECK_CONSTRAINTS CHK\r\n    JOIN SYS.TABLES TAB\r\n      ON (CHK.PARENT_OBJECT_ID = TAB.OBJECT_ID)\r\n    JOIN SYS.COLUMNS COL\r\n      ON (CHK.PARENT_OBJECT_ID = COL.OBJECT_ID\r\n          AND CHK.PARENT_COLUMN_ID = COL.COLUMN_ID)\r\nWHERE TAB.NAME IN ({tableList})\r\nUNION ALL\r\nSELECT OBJ.NAME AS [table_name],\r\n\t'D' AS [constraint_type],\r\n\tDFC.NAME AS [key_name],\r\n\tCOL.NAME AS [key_field],\r\n\tDFC.DEFINITION AS [key_desc]\r\nFROM SYS.DEFAULT_CONSTRAINTS DFC\r\nINNER JOIN SYS.SYSOBJECTS OBJ ON OBJ.ID = DFC.PARENT_OBJECT_ID\r\nINNER JOIN sys.columns COL ON DFC.PARENT_OBJECT_ID = COL.object_id and DFC.parent_column_id=COL.column_id\r\nWHERE OBJ.NAME IN ({tableList})\r\nUNION ALL\r\nSELECT SUBOBJ.name AS [table_name],'R' AS [constraint_type],fk.name AS [key_name],SUBOBJ.NAME+'.'+SUBCOL.name+','+MAINOBJ.name+'.'+MAINCOL.name AS [key_field],'' AS [key_desc] FROM SYS.FOREIGN_KEYS FK\r\nINNER JOIN SYS.sysobjects MAINOBJ ON FK.referenced_object_id=MAINOBJ.ID\r\nINNER JOIN SYS.sysobjects SUBOBJ ON FK.parent_object_id=SUBOBJ.ID\r\nINNER JOIN SYS.foreign_key_columns FKCOLS ON FK.object_id=FKCOLS.constraint_object_id\r\nINNER JOIN SYS.syscolumns SUBCOL ON (SUBOBJ.id=SUBCOL.ID AND FKCOLS.parent_column_id=SUBCOL.colid)\r\nINNER JOIN SYS.SYSCOLUMNS MAINCOL ON (MAINOBJ.id=MAINCOL.id AND FKCOLS.referenced_column_id=MAINCOL.colid)\r\nWHERE SUBOBJ.NAME IN ({tableList});";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				// If the batch yields any count of tables other than five, the method returns the
				// empty dictionary rather than mapping partial results.
				if (dataSet.Tables.Count != 5)
				{
					return schemas;
				}
				columnTable = dataSet.Tables[0];
				indexTable = dataSet.Tables[1];
				keyTable = dataSet.Tables[2];
				triggerTable = dataSet.Tables[3];
				constraintTable = dataSet.Tables[4];
			}
			// Each column row becomes one DbTableColumn. Nullable is true only for the string "1",
			// and Convert.ToString turns a DBNull default into an empty string.
			foreach (DataRow row in columnTable.Rows)
			{
				DbTableColumn dbTableColumn = new DbTableColumn
				{
					Name = Convert.ToString(row["column_name"]),
					DataType = Convert.ToString(row["column_datatype"]),
					Length = Convert.ToInt32(row["column_length"]),
					Precision = Convert.ToInt32(row["column_precision"]),
					Scale = Convert.ToInt32(row["column_scale"]),
					Nullable = (row["column_nullable"].ToString() == "1"),
					DefaultValue = Convert.ToString(row["column_default_value"])
				};
				string tableName = Convert.ToString(row["table_name"]);
				// The first column row seen for a table creates its DbTableSchema, and later rows
				// for the same table only append columns.
				if (schemas.ContainsKey(tableName))
				{
					schemas[tableName].Columns.Add(dbTableColumn);
					continue;
				}
				DbTableSchema dbTableSchema = new DbTableSchema(tableName);
				dbTableSchema.Columns.Add(dbTableColumn);
				schemas[tableName] = dbTableSchema;
			}
			// indexes collects the merged index objects, and indexTableNames records the table
			// each index is filed under. Both are keyed by index name only.
			Dictionary<string, DbTableIndex> indexes = new Dictionary<string, DbTableIndex>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> indexTableNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// Index rows are grouped by index name alone, across all requested tables. Each later
			// row for the same name appends its column to Fields, with a comma placed between
			// the names. The table an index is filed under is the one on its first row.
			foreach (DataRow row in indexTable.Rows)
			{
				string indexName = Convert.ToString(row["index_name"]);
				if (!indexes.ContainsKey(indexName))
				{
					DbTableIndex dbTableIndex = new DbTableIndex();
					dbTableIndex.Name = Convert.ToString(row["index_name"]);
					dbTableIndex.Type = Convert.ToString(row["index_type"]);
					dbTableIndex.Fields = Convert.ToString(row["index_key"]);
					indexes[indexName] = dbTableIndex;
				}
				else
				{
					// For example, rows (T1, IDX_A, FID) and (T1, IDX_A, FNAME) give one index
					// with Fields "FID,FNAME", in the order the rows arrive.
					indexes[indexName].Fields += "," + Convert.ToString(row["index_key"]);
				}
				if (!indexTableNames.ContainsKey(indexName))
				{
					indexTableNames[indexName] = Convert.ToString(row["table_name"]);
				}
			}
			// Indexes are attached only after all rows are merged. A table that has index rows but
			// no column rows gets a new schema here.
			foreach (KeyValuePair<string, string> pair in indexTableNames)
			{
				if (schemas.ContainsKey(pair.Value))
				{
					schemas[pair.Value].Indexes.Add(indexes[pair.Key]);
					continue;
				}
				DbTableSchema dbTableSchema = new DbTableSchema(pair.Value);
				dbTableSchema.Indexes.Add(indexes[pair.Key]);
				schemas[pair.Value] = dbTableSchema;
			}
			// keys and keyTableNames mirror the two index dictionaries above, keyed by key_name.
			Dictionary<string, DbTableKey> keys = new Dictionary<string, DbTableKey>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, string> keyTableNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// Key rows are merged the same way as index rows: grouped by key_name, later key_field
			// values appended after a comma, and the table taken from the first row.
			foreach (DataRow row in keyTable.Rows)
			{
				string keyName = Convert.ToString(row["key_name"]);
				if (!keys.ContainsKey(keyName))
				{
					DbTableKey dbTableKey = new DbTableKey();
					dbTableKey.Name = Convert.ToString(row["key_name"]);
					dbTableKey.Type = Convert.ToString(row["key_type"]);
					dbTableKey.Fields = Convert.ToString(row["key_field"]);
					keys[keyName] = dbTableKey;
				}
				else
				{
					// For example, a primary key PK_T1 returned as rows for FID and FENTRYID ends
					// up with Fields "FID,FENTRYID".
					keys[keyName].Fields += "," + Convert.ToString(row["key_field"]);
				}
				if (!keyTableNames.ContainsKey(keyName))
				{
					keyTableNames[keyName] = Convert.ToString(row["table_name"]);
				}
			}
			// As with indexes, a table reached only through a key row is created here with no
			// columns or indexes.
			foreach (KeyValuePair<string, string> pair in keyTableNames)
			{
				if (schemas.ContainsKey(pair.Value))
				{
					schemas[pair.Value].Keys.Add(keys[pair.Key]);
					continue;
				}
				DbTableSchema dbTableSchema = new DbTableSchema(pair.Value);
				dbTableSchema.Keys.Add(keys[pair.Key]);
				schemas[pair.Value] = dbTableSchema;
			}
			// Triggers are not merged: each row becomes its own DbTableTrigger under its table,
			// creating the schema if needed.
			foreach (DataRow row in triggerTable.Rows)
			{
				DbTableTrigger dbTableTrigger = new DbTableTrigger();
				dbTableTrigger.Name = Convert.ToString(row["trigger_name"]);
				string tableName = Convert.ToString(row["table_name"]);
				if (schemas.ContainsKey(tableName))
				{
					schemas[tableName].Triggers.Add(dbTableTrigger);
					continue;
				}
				DbTableSchema dbTableSchema = new DbTableSchema(tableName);
				dbTableSchema.Triggers.Add(dbTableTrigger);
				schemas[tableName] = dbTableSchema;
			}
			// constraintTable is set only on the SQL Server path, so for Oracle, PostgreSql and
			// GBase every schema's Constraints list stays empty.
			if (constraintTable != null)
			{
				// Each row becomes its own DbTableConstraint, so a constraint over two columns
				// yields two entries. For R rows, the SQL builds key_field as child table.column,
				// then a comma, then parent table.column.
				foreach (DataRow row in constraintTable.Rows)
				{
					DbTableConstraint dbTableConstraint = new DbTableConstraint();
					dbTableConstraint.Name = Convert.ToString(row["key_name"]);
					dbTableConstraint.Type = Convert.ToString(row["constraint_type"]);
					dbTableConstraint.Description = Convert.ToString(row["key_desc"]);
					dbTableConstraint.ColName = Convert.ToString(row["key_field"]);
					string tableName = Convert.ToString(row["table_name"]);
					if (schemas.ContainsKey(tableName))
					{
						schemas[tableName].Constraints.Add(dbTableConstraint);
						continue;
					}
					DbTableSchema dbTableSchema = new DbTableSchema(tableName);
					dbTableSchema.Constraints.Add(dbTableConstraint);
					schemas[tableName] = dbTableSchema;
				}
			}
			return schemas;
		}

		/// <summary>
		/// 查询目标集合里的表结构
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		[SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "对性能没有影响")]
		public Dictionary<string, DbTableColumnSchema> GetTableColumnSchema(Context ctx, List<string> tables)
		{
			Dictionary<string, DbTableColumnSchema> schemas = new Dictionary<string, DbTableColumnSchema>(StringComparer.OrdinalIgnoreCase);
			// The table list is quoted, de-duplicated and upper-cased exactly as in
			// GetTableSchema, and an empty list returns before any query.
			HashSet<string> quotedNames = new HashSet<string>(from e in tables
				select $"'{e?.Replace("'", "''")}'");
			if (quotedNames.Count == 0)
			{
				return schemas;
			}
			DataTable dataTable = null;
			string tableList = string.Join(",", quotedNames).ToUpperInvariant();
			string sql;
			DataSet dataSet;
			// Only the column query runs here, with the same dialect split as GetTableSchema. A
			// database type outside those four returns an empty dictionary.
			if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.PostgreSql || ctx.DatabaseType == DatabaseType.GBase)
			{
				sql = $"/*dialect*/SELECT TABLE_NAME AS table_name,\r\n       COLUMN_NAME AS column_name,\r\n       DATA_TYPE AS column_datatype,\r\n       DATA_LENGTH AS column_length,\r\n       NVL(DATA_PRECISION,0) AS column_precision,\r\n       NVL(DATA_SCALE,0) AS column_scale,\r\n       CASE WHEN NULLABLE = 'Y' THEN '1' ELSE '0' END AS column_nullable,\r\n       DATA_DEFAULT AS column_default_value\r\nFROM user_tab_columns\r\nWHERE table_name IN({tableList})";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				dataTable = dataSet.Tables[0];
			}
			else
			{
				if (ctx.DatabaseType != DatabaseType.MsSql)
				{
					return schemas;
				}
				sql = $"/*dialect*/SELECT  o.name AS table_name,\r\n        col.name AS column_name ,\r\n        t.name AS column_datatype ,\r\n        col.length AS column_length ,\r\n\t\tISNULL(col.prec, 0) AS column_precision ,\r\n\t\tISNULL(col.scale, 0) AS column_scale ,\r\n        CASE WHEN col.isnullable = 1 THEN '1' ELSE '0' END AS column_nullable ,\r\n        ISNULL(comm.text, '') AS column_default_value\r\nFROM    syscolumns col\r\n        INNER JOIN systypes t ON col.xtype = t.xusertype\r\n        INNER JOIN sysobjects o ON col.id = o.id\r\n        LEFT JOIN syscomments comm ON col.cdefault = comm.id\r\nWHERE   o.name IN ({tableList});";
				dataSet = DBUtils.ExecuteDataSet(ctx, sql);
				dataTable = dataSet.Tables[0];
			}
			// The mapping matches GetTableSchema's column loop, but the results go into
			// DbTableColumnSchema objects, which carry only columns.
			foreach (DataRow row in dataTable.Rows)
			{
				DbTableColumn dbTableColumn = new DbTableColumn
				{
					Name = Convert.ToString(row["column_name"]),
					DataType = Convert.ToString(row["column_datatype"]),
					Length = Convert.ToInt32(row["column_length"]),
					Precision = Convert.ToInt32(row["column_precision"]),
					Scale = Convert.ToInt32(row["column_scale"]),
					Nullable = (row["column_nullable"].ToString() == "1"),
					DefaultValue = Convert.ToString(row["column_default_value"])
				};
				string tableName = Convert.ToString(row["table_name"]);
				if (schemas.ContainsKey(tableName))
				{
					schemas[tableName].Columns.Add(dbTableColumn);
					continue;
				}
				DbTableColumnSchema dbTableColumnSchema = new DbTableColumnSchema(tableName);
				dbTableColumnSchema.Columns.Add(dbTableColumn);
				schemas[tableName] = dbTableColumnSchema;
			}
			return schemas;
		}

		[SuppressMessage("Microsoft.Design", "CA1062:验证公共方法的参数", Justification = "<挂起>")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:在失去范围之前释放对象", Justification = "<挂起>")]
		public List<DbSqlInfo> TranslateKsql(Context ctx, List<DbSqlInfo> dbSqlInfos)
		{
			// Each item is changed in place by setting its SqlResult from its own Ksql and
			// TranslateDbType. The same list instance is returned, and ctx is not read.
			foreach (DbSqlInfo dbSqlInfo in dbSqlInfos)
			{
				dbSqlInfo.SqlResult = TransUtil.Translate(dbSqlInfo.Ksql, dbSqlInfo.TranslateDbType);
			}
			return dbSqlInfos;
		}

		public bool GetIsKDEntity(Context ctx, string entityId, string baseFormId)
		{
			// Starts empty, so a form without a stored row is treated as having no inheritance
			// path.
			string inheritPath = string.Empty;
			string strSQL = $"select FInheritPath from {"T_META_OBJECTTYPE"} where FId = @FormID";
			// baseFormId is bound as an AnsiString parameter, and only the first matching row's
			// FInheritPath is read.
			using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, strSQL, new SqlParam("@FormID", KDDbType.AnsiString, baseFormId)))
			{
				if (dataReader.Read())
				{
					inheritPath = DBReaderUtils.GetString(dataReader, "FInheritPath");
				}
				dataReader.Close();
			}
			// For example, the stored path ",A,B," becomes ",A,B,F1," for form F1, while an empty
			// path becomes ",F1,". Either way, the base form itself is included.
			inheritPath = ((!string.IsNullOrEmpty(inheritPath)) ? $"{inheritPath}{baseFormId}," : $",{baseFormId},");
			// Single quotes in entityId are doubled because the value is spliced into the XPath
			// text of both dialect queries below.
			entityId = entityId?.Replace("'", "''");
			StringBuilder formFilter = new StringBuilder();
			formFilter.Append(" WHERE FId IN ('");
			// Trimming the outer commas and turning the inner ones into quote-comma-quote turns
			// ",A,B,F1," into WHERE FId IN ('A','B','F1').
			formFilter.Append(inheritPath.Replace("'", "''").Trim(',').Replace(",", "','"));
			formFilter.Append("')");
			// On SQL Server, the xml exist() method checks each form on the path for a HeadEntity,
			// EntryEntity, SubHeadEntity or SubEntryEntity whose Id equals entityId. A match
			// counts only if the form's package row matches the FPKGID, FISVID or FDEVCODE filter.
			if (ctx.DatabaseType == DatabaseType.MsSql)
			{
				strSQL = $"/*dialect*/SELECT TOP 1 1 \r\nFROM (SELECT FKERNELXML.exist('//HeadEntity[Id=\"{entityId}\"]') AS HeadEntityIdExists,\r\n             FKERNELXML.exist('//EntryEntity[Id=\"{entityId}\"]') AS EntryEntityIdExists,\r\n             FKERNELXML.exist('//SubHeadEntity[Id=\"{entityId}\"]') AS SubHeadEntityIdExists,\r\n             FKERNELXML.exist('//SubEntryEntity[Id=\"{entityId}\"]') AS SubEntryEntityIdExists,FPACKAGEID FROM T_META_OBJECTTYPE {formFilter.ToString()}) A \r\nLEFT JOIN t_bos_installedpackage B ON A.FPACKAGEID=B.FPKGID \r\nWHERE (A.HeadEntityIdExists=1 OR A.EntryEntityIdExists=1 OR A.SubHeadEntityIdExists=1 OR A.SubEntryEntityIdExists=1)\r\nAND (B.FPKGID='K3CLOUD_ERP' OR B.FISVID='KINGDEE' OR B.FDEVCODE='KINGDEE')";
				// ExecuteScalar falls back to 0, so no matching row means the check fails here.
				if (DBUtils.ExecuteScalar(ctx, strSQL, 0) > 0)
				{
					return true;
				}
			}
			else if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.GBase || ctx.DatabaseType == DatabaseType.PostgreSql)
			{
				// The Oracle-style query uses EXISTSNODE for the same four element checks,
				// compares the package columns in upper case, and stops at the first row through
				// rownum=1.
				strSQL = $"/*dialect*/SELECT 1 \r\nFROM (SELECT EXISTSNODE(FKERNELXML,'//HeadEntity[Id=\"{entityId}\"]') AS HeadEntityIdExists,\r\n             EXISTSNODE(FKERNELXML,'//EntryEntity[Id=\"{entityId}\"]') AS EntryEntityIdExists,\r\n             EXISTSNODE(FKERNELXML,'//SubHeadEntity[Id=\"{entityId}\"]') AS SubHeadEntityIdExists,\r\n             EXISTSNODE(FKERNELXML,'//SubEntryEntity[Id=\"{entityId}\"]') AS SubEntryEntityIdExists,FPACKAGEID FROM T_META_OBJECTTYPE {formFilter.ToString()}) A \r\nLEFT JOIN t_bos_installedpackage B ON A.FPACKAGEID=B.FPKGID \r\nWHERE (A.HeadEntityIdExists=1 OR A.EntryEntityIdExists=1 OR A.SubHeadEntityIdExists=1 OR A.SubEntryEntityIdExists=1)\r\nAND (UPPER(B.FPKGID)='K3CLOUD_ERP' OR UPPER(B.FISVID)='KINGDEE' OR UPPER(B.FDEVCODE)='KINGDEE') \r\nAND rownum=1";
				if (DBUtils.ExecuteScalar(ctx, strSQL, 0) > 0)
				{
					return true;
				}
			}
			// Reached when no query found a match, or when the database type is none of the five
			// handled.
			return false;
		}
	}
}
