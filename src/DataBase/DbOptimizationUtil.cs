/*
 * Builds lists of dialect SQL statements that rebuild indexes, refresh statistics or defragment a
 * fixed set of tables, choosing statements by the context's database type. SQL Server and the
 * three Oracle types are handled; any other type gets an empty list. The constructor's table set
 * is kept by reference and bound as a UDT array parameter whenever the database must say which
 * indexes or tables qualify. Oracle index names are looked up once per instance and cached, so
 * later calls reuse the first result. The methods only return statements and do not run them.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.DataBase
{
	/// <summary>
	/// 数据库优化工具类
	/// </summary>
	public class DbOptimizationUtil
	{
		private Context _ctx;

		private HashSet<string> _tableNames;

		/// <summary>
		/// Oracle index names of _tableNames, filled on the first GetTableReindexSql call and never
		/// refreshed.
		/// </summary>
		private HashSet<string> _indexes;

		/// <summary>
		/// Oracle index names of the tables found fragmented, filled on the first Oracle
		/// GetFragmentReorgnizeSql call and reused later even if the fragmented set changes.
		/// </summary>
		private HashSet<string> _indexesdefrag;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="ctx"></param>
		public DbOptimizationUtil(Context ctx, HashSet<string> TableNames)
		{
			_ctx = ctx;
			_tableNames = TableNames;
		}

		/// <summary>
		/// 获取表信息
		/// </summary>
		/// <param name="tabNames"></param>
		/// <returns></returns>
		private HashSet<string> GetTableIndexsForOracle(HashSet<string> tabNames)
		{
			// The cardinality fragment is joined as v, and its FID column is compared with the
			// upper-cased table name because Oracle stores unquoted names in upper case; only
			// NORMAL indexes are listed.
			string sqlIndex = StringUtils.GetSqlWithCardinality(tabNames.Distinct().Count(), "@ids", 2, true);
			string sql = @"SELECT INDEX_NAME FROM USER_INDEXES u
                                join " + sqlIndex + @" v on u.TABLE_NAME=upper(V.FID) 
                                and u.index_type='NORMAL'";
			return GetTableIndex(sql, tabNames);
		}

		private HashSet<string> GetStatisticIndexsForSqlserver(HashSet<string> tabNames)
		{
			string sqlIndex = StringUtils.GetSqlWithCardinality(tabNames.Distinct().Count(), "@ids", 2, true);
			string sql = @"SELECT w.name||' '||u.name INDEX_NAME FROM SYS.INDEXES u
                                join sys.tables w on u.object_id=w.object_id
                                join " + sqlIndex + @" v on w.name=v.fid where u.index_id > 0 ";
			return GetTableIndex(sql, tabNames);
		}

		/// <summary>
		/// 获取表信息
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="tabNames"></param>
		/// <returns></returns>
		private HashSet<string> GetTableIndex(string sql, HashSet<string> tabNames)
		{
			// The whole name set is bound as one UDT parameter named @ids; the HashSet drops
			// repeated INDEX_NAME values.
			SqlParam param = new SqlParam("@ids", KDDbType.Udt, tabNames.ToArray());
			HashSet<string> indexes = new HashSet<string>();
			using (IDataReader reader = DBUtils.ExecuteReader(_ctx, sql, param))
			{
				int indexIdIndex = reader.GetOrdinal("INDEX_NAME");
				while (reader.Read())
				{
					indexes.Add(reader[indexIdIndex].ToString());
				}
			}
			return indexes;
		}

		/// <summary>
		/// 批量生成表格重建索引SQL语句
		/// </summary>
		/// <returns></returns>
		public List<string> GetTableReindexSql()
		{
			int capacity = _tableNames.Count;
			List<string> sqlList = new List<string>(capacity);
			switch (_ctx.DatabaseType)
			{
				case DatabaseType.MSSQL:
					foreach (var item in _tableNames)
					{
						// One ALTER INDEX ALL per table covers every index of that table, so the
						// capacity of one statement per table is exact here.
						sqlList.Add("/*dialect*/Alter index  all on " + item + " rebuild ");
					}
					break;
				case DatabaseType.Oracle:
				case DatabaseType.ORACLE12C:
				case DatabaseType.ORACLE18C:
					if (_indexes == null)
					{
						_indexes = this.GetTableIndexsForOracle(_tableNames);
					}
					foreach (string item in _indexes)
					{
						sqlList.Add("/*dialect*/Alter index " + item + " rebuild ");
					}
					break;
				default:
					break;
			}
			return sqlList;
		}

		/// <summary>
		/// 批量生成表格统计信息SQL语句
		/// </summary>
		/// <returns></returns>
		public List<string> GetStatisticSql()
		{
			List<string> sqlList = new List<string>();
			switch (_ctx.DatabaseType)
			{
				case DatabaseType.MSSQL:
					foreach (string item in _tableNames)
					{
						sqlList.Add("/*dialect*/dbcc dbreindex(" + item + ")");
					}
					break;
				case DatabaseType.Oracle:
				case DatabaseType.ORACLE12C:
				case DatabaseType.ORACLE18C:
					foreach (string item in _tableNames)
					{
						// An item such as "T_A;X" becomes p_bas_analyzetab('T_A','X'); an item
						// without ';' passes only the name, and parts after the second are
						// dropped.
						string[] strItem = item.Split(';');
						if (strItem.Length > 1)
						{
							sqlList.Add("/*dialect*/ begin p_bas_analyzetab('" + strItem[0] + "','" + strItem[1] + "'); end;");
						}
						else
						{
							sqlList.Add("/*dialect*/ begin p_bas_analyzetab('" + item + "'); end;");
						}
					}
					break;
				default:
					break;
			}
			return sqlList;
		}

		/// <summary>
		///获取需要重建索引的表 
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		private HashSet<string> GetNeedDefragTable(string sql)
		{
			// Binds the constructor's full table set and reads the table_name column, so both
			// defrag queries must return that column name.
			SqlParam param = new SqlParam("@ids", KDDbType.Udt, _tableNames.ToArray());
			HashSet<string> indexes = new HashSet<string>();
			using (IDataReader reader = DBUtils.ExecuteReader(_ctx, sql, param))
			{
				int indexIdIndex = reader.GetOrdinal("table_name");
				while (reader.Read())
				{
					indexes.Add(reader[indexIdIndex].ToString());
				}
			}
			return indexes;
		}
		private HashSet<string> GetNeedDefragTableForOracle()
		{
			// A table qualifies when its blocks, counted as 8192 bytes each, exceed its row data
			// by more than 30%. Example: 100 blocks (819200 bytes) with 1000 rows of 500 bytes
			// gives (819200-500000)/500000 = 0.64, so the table is chosen. decode turns a zero
			// product into 1 so nothing divides by zero.
			var sql = @"/*dialect*/select u.table_name 
                                from user_tables u
                                join ( select /*+ cardinality(b," +
					  this._tableNames.Count.ToString() +
					  @")*/COLUMN_VALUE as FID from table(udt_varchartable(:ids_udt)) b)  v on u.TABLE_NAME=upper(V.FID) where (u.blocks*8192-u.avg_row_len*u.num_rows)/decode(u.avg_row_len*u.num_rows,0,1,u.avg_row_len*u.num_rows)>0.3 ";
			return this.GetNeedDefragTable(sql);
		}
		private HashSet<string> GetNeedDefragTableForSqlServer()
		{
			// A table qualifies when any of its indexes is more than 30% fragmented in the LIMITED
			// scan; several such indexes give several rows, which the HashSet merges.
			var sql = @"/*dialect*/select
                                v.fid table_name
                            FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL , NULL, 'LIMITED') u	
                            join  @ids_udt2 v on object_name(u.object_id)=V.FID 
                            WHERE u.avg_fragmentation_in_percent > 30.0 AND u.index_id > 0 ";
			return this.GetNeedDefragTable(sql);
		}

		/// <summary>
		/// 生成碎片整理SQL语句
		/// </summary>
		/// <returns></returns>
		public List<string> GetFragmentReorgnizeSql()
		{
			List<string> sqlList = new List<string>();
			List<string> indexSqlList = new List<string>();
			HashSet<string> indexes;
			switch (_ctx.DatabaseType)
			{

				case DatabaseType.MSSQL:
					indexes = GetNeedDefragTableForSqlServer();
					foreach (string item in indexes)
					{
						sqlList.Add("/*dialect*/Dbcc dbreindex(" + item + ")");
					}
					break;
				case DatabaseType.Oracle:
				case DatabaseType.ORACLE12C:
				case DatabaseType.ORACLE18C:
					indexes = GetNeedDefragTableForOracle();
					foreach (var idx in indexes)
					{
						// Moving an Oracle table leaves its indexes unusable, so each move is
						// followed by table statistics and, below, a rebuild of every index of the
						// fragmented tables.
						sqlList.Add("/*dialect*/Alter Table " + idx + " move ");
						sqlList.Add("/*dialect*/ begin p_bas_analyzetab('" + idx + "'); end;");
					}
					if (_indexesdefrag == null)
					{
						_indexesdefrag = this.GetTableIndexsForOracle(indexes);
					}
					foreach (var idx in _indexesdefrag)
					{
						sqlList.Add("/*dialect*/Alter index " + idx + " rebuild ");
						indexSqlList.Add("/*dialect*/Analyze Index " + idx + " compute statistics ");
					}
					break;
				default:
					break;
			}
			// Index analyses were held apart and go last, so every rebuild runs before any index
			// statistics are computed.
			sqlList.AddRange(indexSqlList);
			return sqlList;
		}
	}
}
