/*
 * Builds and runs a select whose where text holds placeholders written as (key). Execute replaces
 * each placeholder with a comma-separated list of literals from the matching HashSet. It then
 * selects through the data manager for the given entity type and driver.
 */
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.BusinessFlow
{

	internal sealed class SqlInCommand<T>
	{
		private string _where;
		private Dictionary<string, HashSet<T>> _pars;

		public SqlInCommand(string where, Dictionary<string, HashSet<T>> pars)
		{
			_where = where;
			_pars = pars;
		}

		/// <summary>
		/// 执行sql
		/// </summary>
		/// <param name="driver"></param>
		/// <param name="dt"></param>
		/// <returns></returns>
		public IList Execute(IDbDriver driver, IDataEntityType dt)
		{
			foreach (var item in _pars)
			{
				var ids = item.Value;

				if (ids != null)
				{
					// The result is stored back into _where, so after one Execute the placeholders
					// are gone; a null set leaves its placeholder as written. For example, "FID in
					// (ids)" with ints {3,5} becomes "FID in (3,5)", in the set's enumeration
					// order.
					_where = _where.Replace("(" + item.Key + ")", "(" + GetIdsWhereSql(ids) + ")");
				}
			}

			var manager = DataManagerUtils.GetDataManager(dt, driver);
			var list = manager.Select(_where);

			return list;
		}

		/// <summary>
		/// in 语句的条件
		/// </summary>
		/// <returns></returns>
		private static string GetIdsWhereSql(HashSet<T> ids)
		{
			if (ids == null || ids.Count == 0)
			{
				// An empty set becomes a single empty-string literal, so the in list is never
				// empty.
				return "''";
			}

			System.Func<T, string> convertToStringFunc;

			if (typeof(T) == typeof(string)) 
			{
				convertToStringFunc = p => "'" + GetSafeString((string)(object)p) + "'";
			} 
			else if (typeof(T) == typeof(System.Guid))
			{
				convertToStringFunc = p => { var g = (System.Guid)(object)p; return "'" + g.ToString("D") + "'"; };
			} 
			else if (typeof(T) == typeof(System.Int32) || typeof(T) == typeof(System.Int64)) 
			{
				convertToStringFunc = p => p.ToString();
			} else {
				convertToStringFunc = p => "'" + GetSafeString(p.ToString()) + "'";//其他类型先转换为字符串
			}
			return string.Join(",", ids.Select(p => convertToStringFunc(p)));
		}

		/// <summary>
		/// 在sql里加单引号会造成不安全，需要防sql注入
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		private static string GetSafeString(string p)
		{
			// Each single quote is turned into a double-quote character, so a'b becomes a"b inside
			// its surrounding quotes.
			if (p.Contains<char>('\''))
			{
				return p.Replace('\'', '\"');
			}

			return p;
		}
	}
}
